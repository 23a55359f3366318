-- Stand-in for the database procedure: records a file the DMS has stored for folio p_fs_folio_no (p_action
-- 'Add'; status 'Z' when finalised), returning its new fs_id, its action date and its locator (the path given).
-- Error 50000 for an unknown folio.
-- @p_fs_id int OUTPUT
-- @p_action varchar
-- @p_fs_act_date datetime OUTPUT
-- @p_fs_act_user varchar
-- @p_fs_folio_no int
-- @p_fs_locator varchar OUTPUT
-- @p_fs_mail_sent_on datetime
-- @p_fs_storage varchar
-- @p_fs_server varchar
-- @p_fs_checksum varchar
-- @p_fs_client_web_access varchar
-- @p_fs_file_name varchar
-- @p_fs_file_size bigint
-- @p_fs_mail_attachment_count int
-- @p_fs_status varchar
SELECT 'Folio ' || @p_fs_folio_no || ' was not found.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Matter_Folios WHERE Folio_No = @p_fs_folio_no);
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@p_fs_act_date";
INSERT INTO Folios_Storage (fs_act_date, fs_act_user, fs_checksum, fs_client_web_access, fs_file_name, fs_file_size,
  fs_folio_no, fs_locator, fs_mail_attachment_count, fs_mail_sent_on, fs_server, fs_status, fs_storage)
SELECT @p_fs_act_date, @p_fs_act_user, @p_fs_checksum, @p_fs_client_web_access, @p_fs_file_name, @p_fs_file_size,
  @p_fs_folio_no, @p_fs_locator, @p_fs_mail_attachment_count, @p_fs_mail_sent_on, @p_fs_server, @p_fs_status, @p_fs_storage
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_fs_id" WHERE @p_action = 'Add';
