-- Stand-in for the database procedure: the archive index entries destroyed between p_from and p_to (either
-- may be null: open), at most p_max_records.
-- @p_from datetime
-- @p_to datetime
-- @p_max_records int
SELECT * FROM VMatter_Archive_Index
WHERE mai_destroy_date_actual IS NOT NULL AND (@p_from IS NULL OR mai_destroy_date_actual >= @p_from)
  AND (@p_to IS NULL OR mai_destroy_date_actual <= @p_to)
ORDER BY mai_destroy_date_actual, mai_matter LIMIT @p_max_records;
