-- Stand-in for the database procedure: the archive index (archived and purged matters) whose description holds the text, at most p_max_records.
-- @p_matter_description varchar
-- @p_max_records int
SELECT * FROM VMatter_Archive_Index WHERE mai_desc LIKE '%' || @p_matter_description || '%' ORDER BY mai_desc, mai_matter LIMIT @p_max_records;
