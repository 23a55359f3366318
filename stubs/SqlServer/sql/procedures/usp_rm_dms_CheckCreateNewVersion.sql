-- Stand-in for the database procedure: before a new version of folio p_folio_no is made, the stored files
-- of the versions of that folio (same original) that are not finalised yet (status 'Z') (DmsDataSet.FolioDocument).
-- @p_folio_no int
SELECT d.* FROM vw_FolioDocument d
WHERE d.fs_status IS NOT 'Z' AND d.fs_folio_no IN (SELECT v.Folio_No FROM Matter_Folios v JOIN Matter_Folios f ON f.Folio_No = @p_folio_no
    AND CASE WHEN v.mfo_orig_fol_no > 0 THEN v.mfo_orig_fol_no ELSE v.Folio_No END = CASE WHEN f.mfo_orig_fol_no > 0 THEN f.mfo_orig_fol_no ELSE f.Folio_No END)
ORDER BY d.fs_id;
