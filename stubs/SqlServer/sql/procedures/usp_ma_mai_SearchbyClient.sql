-- Stand-in for the database procedure: the archive index (archived and purged matters) of an entity,
-- at most p_max_records.
-- @p_client varchar
-- @p_max_records int
SELECT * FROM VMatter_Archive_Index WHERE mai_client = @p_client ORDER BY mai_matter LIMIT @p_max_records;
