-- Stand-in for the database procedure: where the first stored file of folio p_folio_no lies (FilePhysicalLocation,
-- its locator) and its status (FileStatus), for the DMS; no row for a folio without a stored file, nor for a client
-- web user (system access C) unless the folio is open to client web access on a matter it sees (fn_GetMatterIdsByUser).
-- @p_folio_no int
-- @p_userid varchar
SELECT fs_locator AS FilePhysicalLocation, fs_status AS FileStatus FROM Folios_Storage
WHERE fs_folio_no = @p_folio_no
  AND (NOT EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @p_userid AND instr('|' || upper(ifnull(re_system_access, '')) || '|', '|C|') > 0)
    OR EXISTS (SELECT 1 FROM Matter_Folios WHERE Folio_No = @p_folio_no AND mfo_client_web_access = 'Y' AND mfo_file_ind = 'M'
      AND mfo_matter IN (SELECT ID FROM dbo.fn_GetMatterIdsByUser(@p_userid))))
ORDER BY fs_id LIMIT 1;
