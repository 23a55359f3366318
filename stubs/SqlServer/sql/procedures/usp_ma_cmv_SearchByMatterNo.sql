-- Stand-in for the database procedure: the archived (purged) matters from a matter number on, at most p_max_records.
-- @p_cmv_matter int
-- @p_max_records int
SELECT * FROM ArchiveMatters WHERE cmv_matter >= @p_cmv_matter ORDER BY cmv_matter LIMIT @p_max_records;
