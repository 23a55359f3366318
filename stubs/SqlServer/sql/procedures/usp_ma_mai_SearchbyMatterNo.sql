-- Stand-in for the database procedure: the archive index (archived and purged matters) from a matter number on,
-- at most p_max_records.
-- @p_matter_no int
-- @p_max_records int
SELECT * FROM VMatter_Archive_Index WHERE mai_matter >= @p_matter_no ORDER BY mai_matter LIMIT @p_max_records;
