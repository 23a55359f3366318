-- Stand-in for the database procedure: the folios with a scanned document of author p_mfo_author still unread
-- (sc_read_status 'N'), of the register types p_filter lists (comma-separated; empty or 'A' for all). Only folios with
-- no security level, a level among p_mfo_sec_levels, or '$' written by p_mfo_author (FoliosDataSet.Folios).
-- @p_mfo_author varchar
-- @p_mfo_sec_levels varchar
-- @p_filter varchar
SELECT f.* FROM vw_Folios f
WHERE f.Folio_No IN (SELECT sc_folio_no FROM ScanDocs WHERE upper(sc_author) = upper(@p_mfo_author) AND sc_read_status = 'N')
  AND (ifnull(@p_filter, '') IN ('', 'A') OR instr(',' || replace(@p_filter, ' ', '') || ',', ',' || f.mfo_reg_type || ',') > 0)
  AND (ifnull(f.mfo_sec_level, '') = '' OR instr(',' || ifnull(@p_mfo_sec_levels, '') || ',', ',' || f.mfo_sec_level || ',') > 0
    OR (f.mfo_sec_level = '$' AND upper(f.mfo_author) = upper(@p_mfo_author)))
ORDER BY f.mfo_date_crt DESC, f.Folio_No DESC;
