-- Stand-in for the database procedure: deletes one service component if its action date is still the one read
-- (no date: not compared); error 50000 if not, or if it no longer exists.
-- @p_action varchar
-- @p_mcc_act_date datetime
-- @p_mcc_act_user varchar
-- @p_mcc_id int
SELECT 'The service component was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM MatterComponents WHERE mcc_id = @p_mcc_id AND (@p_mcc_act_date IS NULL OR mcc_act_date = @p_mcc_act_date));
DELETE FROM MatterComponents WHERE mcc_id = @p_mcc_id;
