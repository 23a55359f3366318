-- Stand-in for the database procedure: one folio (FoliosDataSet.Folios).
-- Only folios the user may see: no security level, a level among p_sec_levels (comma-separated), or '$' when
-- p_userid wrote it.
-- @p_Folio_No int
-- @p_sec_levels varchar
-- @p_userid varchar
SELECT f.* FROM vw_Folios f
WHERE f.Folio_No = @p_Folio_No
  AND (ifnull(f.mfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || f.mfo_sec_level || ',') > 0
    OR (f.mfo_sec_level = '$' AND upper(f.mfo_author) = upper(@p_userid)))
ORDER BY f.mfo_date_crt DESC, f.Folio_No DESC;
