-- Stand-in for the database procedure: the archive index (archived and purged matters) whose location starts with the text, at most p_max_records.
-- @p_location varchar
-- @p_max_records int
SELECT * FROM VMatter_Archive_Index WHERE mai_location LIKE @p_location || '%' ORDER BY mai_location, mai_arch_no LIMIT @p_max_records;
