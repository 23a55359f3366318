-- Stand-in for the database procedure: the archived (purged) matters whose location starts with the text, at most p_max_records.
-- @p_cmv_location varchar
-- @p_max_records int
SELECT * FROM ArchiveMatters WHERE cmv_location LIKE @p_cmv_location || '%' ORDER BY cmv_location, cmv_matter LIMIT @p_max_records;
