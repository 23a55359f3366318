-- Stand-in for the database procedure: the records of the Word (docx) files on server p_server
-- numbered between the two given, to check; p_max_records 0 gives all.
-- @p_starting_storage_id int
-- @p_ending_storage_id int
-- @p_server varchar
-- @p_max_records int
SELECT fs_id, fs_act_date, fs_checksum, fs_client_web_access, fs_file_name, fs_file_size, fs_folio_no, fs_locator,
  fs_mail_attachment_count, fs_mail_sent_on, fs_server, fs_status, fs_storage
FROM Folios_Storage
WHERE fs_id BETWEEN @p_starting_storage_id AND @p_ending_storage_id AND fs_server = @p_server AND lower(fs_storage) = 'docx'
ORDER BY fs_id
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
