-- Stand-in for the database procedure: the archived (purged) matters from an archive number on, at most p_max_records.
-- @p_cmv_arch_no int
-- @p_max_records int
SELECT * FROM ArchiveMatters WHERE cmv_arch_no >= @p_cmv_arch_no ORDER BY cmv_arch_no, cmv_matter LIMIT @p_max_records;
