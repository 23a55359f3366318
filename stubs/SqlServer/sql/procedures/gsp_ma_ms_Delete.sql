-- Stand-in for the database procedure: deletes one matter service if its action date is still the one read (no
-- date: not compared); error 50000 if not, or if it no longer exists. Its components go with it.
-- @p_action varchar
-- @p_ms_act_date datetime
-- @p_ms_act_user varchar
-- @p_ms_id int
SELECT 'The matter service was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM MatterServices WHERE ms_id = @p_ms_id AND (@p_ms_act_date IS NULL OR ms_act_date = @p_ms_act_date));
DELETE FROM MatterComponents WHERE EXISTS (SELECT 1 FROM MatterServices WHERE ms_id = @p_ms_id AND mcc_matter = ms_matter AND mcc_service_no = ms_service_no);
DELETE FROM MatterServices WHERE ms_id = @p_ms_id;
