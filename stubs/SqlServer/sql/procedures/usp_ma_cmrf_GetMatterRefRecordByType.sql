-- Stand-in for the database procedure: a matter's references of one type.
-- @p_cmrf_matter int
-- @p_cmrf_type varchar
SELECT * FROM MatterReferences WHERE cmrf_matter = @p_cmrf_matter AND cmrf_type = @p_cmrf_type ORDER BY cmrf_id;
