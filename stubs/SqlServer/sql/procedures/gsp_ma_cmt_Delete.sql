-- Stand-in for the database procedure: deletes one transit register entry if its action date is still the one
-- read (no date: not compared); error 50000 if not, or if it no longer exists.
-- @p_action varchar
-- @p_cmt_act_date datetime
-- @p_cmt_act_usr varchar
-- @p_cmt_id int
SELECT 'The transit register entry was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Transit_Reg WHERE cmt_id = @p_cmt_id AND (@p_cmt_act_date IS NULL OR cmt_act_date = @p_cmt_act_date));
DELETE FROM Transit_Reg WHERE cmt_id = @p_cmt_id;
