-- Stand-in for the database procedure: the folios that entity p_client sees through client web access: those
-- flagged 'Y' of its matters (FoliosDataSet.Folios).
-- Only folios the user may see: no security level, a level among p_sec_levels (comma-separated), or '$' when
-- p_userid wrote it.
-- @p_client varchar
-- @p_sec_levels varchar
-- @p_userid varchar
SELECT f.* FROM vw_Folios f
WHERE f.mfo_client_web_access = 'Y' AND f.mfo_file_ind = 'M' AND f.mfo_matter IN (SELECT cma_matter FROM Matter WHERE cma_client = @p_client)
  AND (ifnull(f.mfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || f.mfo_sec_level || ',') > 0
    OR (f.mfo_sec_level = '$' AND upper(f.mfo_author) = upper(@p_userid)))
ORDER BY f.mfo_date_crt DESC, f.Folio_No DESC;
