-- Stand-in for the database procedure: the folios whose archive directory is like p_mfo_archive_directory
-- (the caller appends '%'), newest first; p_max_records 0 gives all (FoliosDataSet.Folios).
-- Only folios the user may see: no security level, a level among p_sec_levels (comma-separated), or '$' when
-- p_userid wrote it.
-- @p_mfo_archive_directory varchar
-- @p_sec_levels varchar
-- @p_userid varchar
-- @p_max_records int
SELECT f.* FROM vw_Folios f
WHERE f.mfo_archive_directory LIKE @p_mfo_archive_directory
  AND (ifnull(f.mfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || f.mfo_sec_level || ',') > 0
    OR (f.mfo_sec_level = '$' AND upper(f.mfo_author) = upper(@p_userid)))
ORDER BY f.mfo_date_crt DESC, f.Folio_No DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
