-- Stand-in for the database procedure: the archive index (archived and purged matters) from an archive number on,
-- at most p_max_records.
-- @p_from_arch_no int
-- @p_max_records int
SELECT * FROM VMatter_Archive_Index WHERE mai_arch_no >= @p_from_arch_no ORDER BY mai_arch_no, mai_matter LIMIT @p_max_records;
