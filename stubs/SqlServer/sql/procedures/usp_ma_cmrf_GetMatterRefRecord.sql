-- Stand-in for the database procedure: one matter reference by its id.
-- @p_cmrf_id int
SELECT * FROM MatterReferences WHERE cmrf_id = @p_cmrf_id;
