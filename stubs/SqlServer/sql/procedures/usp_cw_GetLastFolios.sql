-- Stand-in for the database procedure: the folios of matter p_cma_matter open to client web access, newest
-- first, with the number of files stored for each; none unless client web user p_username sees the matter.
-- @p_cma_matter int
-- @p_username varchar
SELECT Folio_No, mfo_date_crt, mfo_type, mfo_to_from, mfo_author, mfo_ref_no,
       (SELECT count(*) FROM Folios_Storage WHERE fs_folio_no = Folio_No) AS w_document_count
FROM Matter_Folios
WHERE mfo_matter = @p_cma_matter AND mfo_client_web_access = 'Y'
  AND EXISTS (SELECT 1 FROM CWA_Resource_Matters WHERE cw_res_no = @p_username AND cw_matter = @p_cma_matter)
ORDER BY mfo_date_crt DESC, Folio_No DESC;
