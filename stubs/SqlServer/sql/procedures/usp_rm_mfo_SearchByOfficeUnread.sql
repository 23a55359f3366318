-- Stand-in for the database procedure: the folios with a scanned document of work unit p_sc_work_unit still unread
-- (sc_read_status 'N') that was sent or received from p_sc_date_sr on; p_max_records 0 gives all
-- (FoliosDataSet.Folios).
-- @p_sc_work_unit varchar
-- @p_sc_date_sr datetime
-- @p_max_records int
SELECT f.* FROM vw_Folios f
WHERE f.Folio_No IN (SELECT sc_folio_no FROM ScanDocs WHERE sc_work_unit = @p_sc_work_unit AND sc_read_status = 'N' AND sc_date_sr >= @p_sc_date_sr)
ORDER BY f.mfo_date_crt DESC, f.Folio_No DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
