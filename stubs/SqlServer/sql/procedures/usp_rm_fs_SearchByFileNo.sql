-- Stand-in for the database procedure: the records of the stored files of the folios of one file
-- (p_mfo_file_ind, p_mfo_matter) (FoliosStorageDataSet.Folios_Storage).
-- @p_mfo_file_ind varchar
-- @p_mfo_matter int
SELECT fs_id, fs_act_date, fs_checksum, fs_client_web_access, fs_file_name, fs_file_size, fs_folio_no, fs_locator,
  fs_mail_attachment_count, fs_mail_sent_on, fs_server, fs_status, fs_storage
FROM Folios_Storage
WHERE fs_folio_no IN (SELECT Folio_No FROM Matter_Folios WHERE mfo_file_ind = @p_mfo_file_ind AND mfo_matter = @p_mfo_matter)
ORDER BY fs_id;
