-- Stand-in for the database procedure: the records of the stored files of folio p_folio_no
-- (FoliosStorageDataSet.Folios_Storage), first stored first.
-- @p_folio_no int
SELECT fs_id, fs_act_date, fs_checksum, fs_client_web_access, fs_file_name, fs_file_size, fs_folio_no, fs_locator,
  fs_mail_attachment_count, fs_mail_sent_on, fs_server, fs_status, fs_storage
FROM Folios_Storage
WHERE fs_folio_no = @p_folio_no
ORDER BY fs_id;
