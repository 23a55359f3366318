-- Stand-in for the database procedure: deletes one matter reference if its action date is still the one read (no
-- date: not compared); error 50000 if not, or if it no longer exists.
-- @p_action varchar
-- @p_cmrf_act_date datetime
-- @p_cmrf_act_usr varchar
-- @p_cmrf_id int
SELECT 'The matter reference was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM MatterReferences WHERE cmrf_id = @p_cmrf_id AND (@p_cmrf_act_date IS NULL OR cmrf_act_date = @p_cmrf_act_date));
DELETE FROM MatterReferences WHERE cmrf_id = @p_cmrf_id;
