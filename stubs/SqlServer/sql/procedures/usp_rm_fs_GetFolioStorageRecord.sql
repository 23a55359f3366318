-- Stand-in for the database procedure: one stored file's record (FoliosStorageDataSet.Folios_Storage); no row
-- for an unknown one.
-- @p_fs_id int
SELECT fs_id, fs_act_date, fs_checksum, fs_client_web_access, fs_file_name, fs_file_size, fs_folio_no, fs_locator,
  fs_mail_attachment_count, fs_mail_sent_on, fs_server, fs_status, fs_storage
FROM Folios_Storage
WHERE fs_id = @p_fs_id
ORDER BY fs_id;
