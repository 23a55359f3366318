-- Stand-in for the database procedure: deletes one pay item or allowance line of a pay if its action date is still
-- the one read (error 50000 if not).
-- @p_action varchar
-- @p_etd_act_date datetime
-- @p_etd_act_usr varchar
-- @p_etd_id int
SELECT 'The pay line was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Earn_Tran_Det WHERE etd_id = @p_etd_id AND etd_act_date = @p_etd_act_date);
DELETE FROM Earn_Tran_Det WHERE etd_id = @p_etd_id;
