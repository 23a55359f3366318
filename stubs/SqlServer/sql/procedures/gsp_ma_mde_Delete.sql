-- Stand-in for the database procedure: deletes one estimated disbursement if its action date is still the one
-- read (no date: not compared); error 50000 if not, or if it no longer exists.
-- @p_action varchar
-- @p_mde_act_date datetime
-- @p_mde_act_user varchar
-- @p_mde_id int
SELECT 'The estimated disbursement was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Matter_Est_Disbursements WHERE mde_id = @p_mde_id AND (@p_mde_act_date IS NULL OR mde_act_date = @p_mde_act_date));
DELETE FROM Matter_Est_Disbursements WHERE mde_id = @p_mde_id;
