-- Stand-in for the database procedure: the archived (purged) matters whose description holds the text, at most p_max_records.
-- @p_cmv_desc varchar
-- @p_max_records int
SELECT * FROM ArchiveMatters WHERE cmv_desc LIKE '%' || @p_cmv_desc || '%' ORDER BY cmv_desc, cmv_matter LIMIT @p_max_records;
