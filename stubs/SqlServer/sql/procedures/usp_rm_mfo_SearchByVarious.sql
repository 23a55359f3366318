-- Stand-in for the database procedure: the folios that match every filter given (a null filter matches all):
-- number, file (p_mfo_file_ind, p_mfo_matter), author; newest first; p_max_records 0 gives all (FoliosDataSet.Folios
-- columns). For p_filter_user only folios with no security level, or '$' ones that user wrote, and for a client web
-- user (system access C) only those open to client web access on a matter it sees, as usp_rm_mfo_GetFolioInfoForDms; for
-- p_filter_user_cwa only the folios flagged for client web access of the matters that client web user sees
-- (fn_GetMatterIdsByUser).
-- @p_folio_no int
-- @p_mfo_file_ind varchar
-- @p_mfo_matter int
-- @p_mfo_author varchar
-- @p_max_records int
-- @p_filter_user varchar
-- @p_filter_user_cwa varchar
SELECT f.* FROM vw_Folios f
WHERE (@p_folio_no IS NULL OR f.Folio_No = @p_folio_no)
  AND (@p_mfo_file_ind IS NULL OR f.mfo_file_ind = @p_mfo_file_ind)
  AND (@p_mfo_matter IS NULL OR f.mfo_matter = @p_mfo_matter)
  AND (@p_mfo_author IS NULL OR upper(f.mfo_author) = upper(@p_mfo_author))
  AND (@p_filter_user IS NULL OR ifnull(f.mfo_sec_level, '') = '' OR (f.mfo_sec_level = '$' AND upper(f.mfo_author) = upper(@p_filter_user)))
  AND (@p_filter_user IS NULL OR NOT EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @p_filter_user AND instr('|' || upper(ifnull(re_system_access, '')) || '|', '|C|') > 0)
    OR (f.mfo_client_web_access = 'Y' AND f.mfo_file_ind = 'M' AND f.mfo_matter IN (SELECT ID FROM dbo.fn_GetMatterIdsByUser(@p_filter_user))))
  AND (@p_filter_user_cwa IS NULL OR (f.mfo_client_web_access = 'Y' AND f.mfo_file_ind = 'M'
    AND f.mfo_matter IN (SELECT ID FROM dbo.fn_GetMatterIdsByUser(@p_filter_user_cwa))))
ORDER BY f.mfo_date_crt DESC, f.Folio_No DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
