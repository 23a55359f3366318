-- Stand-in for the database procedure: the stored files of folio p_folio_no with their check-outs, first stored
-- first (DmsDataSet.FolioDocument).
-- @p_folio_no int
SELECT d.* FROM vw_FolioDocument d
WHERE d.fs_folio_no = @p_folio_no
ORDER BY d.fs_id;
