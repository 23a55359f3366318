-- Stand-in for the database procedure: deletes one notation if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_no_act_usr varchar
-- @p_no_act_date datetime OUTPUT
-- @p_no_id int
SELECT 'The notation was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_Notations WHERE no_id = @p_no_id AND no_act_date = @p_no_act_date);
DELETE FROM ls_Notations WHERE no_id = @p_no_id;
