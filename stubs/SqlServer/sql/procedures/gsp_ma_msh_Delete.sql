-- Stand-in for the database procedure: deletes one status history entry if its action date is still the one read
-- (no date: not compared); error 50000 if not, or if it no longer exists.
-- @p_action varchar
-- @p_msh_act_date datetime
-- @p_msh_act_user varchar
-- @p_msh_id int
SELECT 'The status history entry was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Matter_Status_History WHERE msh_id = @p_msh_id AND (@p_msh_act_date IS NULL OR msh_act_date = @p_msh_act_date));
DELETE FROM Matter_Status_History WHERE msh_id = @p_msh_id;
