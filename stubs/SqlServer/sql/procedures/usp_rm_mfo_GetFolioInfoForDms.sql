-- Stand-in for the database procedure: where the first stored file of folio p_folio_no lies (FilePhysicalLocation,
-- its locator) and its status (FileStatus), for the DMS; no row for a folio without a stored file.
-- @p_folio_no int
-- @p_userid varchar
SELECT fs_locator AS FilePhysicalLocation, fs_status AS FileStatus FROM Folios_Storage
WHERE fs_folio_no = @p_folio_no ORDER BY fs_id LIMIT 1;
