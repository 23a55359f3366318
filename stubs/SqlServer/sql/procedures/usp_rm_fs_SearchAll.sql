-- Stand-in for the database procedure: the records of all stored files (FoliosStorageDataSet.Folios_Storage):
-- p_archived 'Y' those an archive action has moved (FoliosArch 'Passed'), 'N' the others.
-- @p_archived varchar
SELECT fs_id, fs_act_date, fs_checksum, fs_client_web_access, fs_file_name, fs_file_size, fs_folio_no, fs_locator,
  fs_mail_attachment_count, fs_mail_sent_on, fs_server, fs_status, fs_storage
FROM Folios_Storage
WHERE (fs_id IN (SELECT fa_fs_id FROM FoliosArch WHERE fa_status = 'Passed')) = (@p_archived = 'Y')
ORDER BY fs_id;
