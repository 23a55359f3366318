-- Stand-in for the database procedure: the archive index entries whose proposed destroy date lies between
-- p_from and p_to (either may be null: open), without those already destroyed when p_exclude_actual_destroyed,
-- at most p_max_records.
-- @p_from datetime
-- @p_to datetime
-- @p_exclude_actual_destroyed bit
-- @p_max_records int
SELECT * FROM VMatter_Archive_Index
WHERE mai_destroy_date IS NOT NULL AND (@p_from IS NULL OR mai_destroy_date >= @p_from) AND (@p_to IS NULL OR mai_destroy_date <= @p_to)
  AND (NOT @p_exclude_actual_destroyed OR mai_destroy_date_actual IS NULL)
ORDER BY mai_destroy_date, mai_matter LIMIT @p_max_records;
