-- Stand-in for the database procedure: the folios p_list names (comma-separated) (FoliosDataSet.Folios).
-- Only folios the user may see: no security level, a level among p_sec_levels (comma-separated), or '$' when
-- p_userid wrote it.
-- @p_list varchar
-- @p_sec_levels varchar
-- @p_userid varchar
SELECT f.* FROM vw_Folios f
WHERE instr(',' || replace(@p_list, ' ', '') || ',', ',' || f.Folio_No || ',') > 0
  AND (ifnull(f.mfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || f.mfo_sec_level || ',') > 0
    OR (f.mfo_sec_level = '$' AND upper(f.mfo_author) = upper(@p_userid)))
ORDER BY f.mfo_date_crt DESC, f.Folio_No DESC;
