-- Stand-in for the database procedure: the records of the stored files on server p_server from record
-- p_starting_id on that have no size yet; p_max_records 0 gives all.
-- @p_server varchar
-- @p_starting_id int
-- @p_max_records int
SELECT fs_id, fs_act_date, fs_checksum, fs_client_web_access, fs_file_name, fs_file_size, fs_folio_no, fs_locator,
  fs_mail_attachment_count, fs_mail_sent_on, fs_server, fs_status, fs_storage
FROM Folios_Storage
WHERE fs_server = @p_server AND fs_id >= @p_starting_id AND fs_file_size IS NULL
ORDER BY fs_id
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
