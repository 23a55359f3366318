-- Stand-in for the database procedure: the archived (purged) matters of an entity, at most p_max_records.
-- @p_cmv_client varchar
-- @p_max_records int
SELECT * FROM ArchiveMatters WHERE cmv_client = @p_cmv_client ORDER BY cmv_matter LIMIT @p_max_records;
