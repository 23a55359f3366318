-- Stand-in for the database procedure: saves one stored file's record. p_action 'Add' inserts it (a new fs_id),
-- 'Modify' updates it if its action date is still the one read (error 50000 if not); both stamp the action date
-- and user.
-- @p_action varchar
-- @p_fs_act_date datetime
-- @p_fs_act_user varchar
-- @p_fs_folio_no int
-- @p_fs_id int
-- @p_fs_locator varchar
-- @p_fs_storage varchar
-- @p_fs_server varchar
-- @p_fs_checksum varchar
-- @p_fs_client_web_access varchar
-- @p_fs_file_name varchar
-- @p_fs_status varchar
-- @p_fs_file_size bigint
-- @p_fs_mail_sent_on datetime
-- @p_fs_mail_attachment_count int
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', fs_act_date, '+1 second') FROM Folios_Storage WHERE fs_id = @p_fs_id AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'The folio attachment was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Folios_Storage WHERE fs_id = @p_fs_id AND fs_act_date = @p_fs_act_date);
INSERT INTO Folios_Storage (fs_act_date, fs_act_user, fs_checksum, fs_client_web_access, fs_file_name, fs_file_size,
  fs_folio_no, fs_locator, fs_mail_attachment_count, fs_mail_sent_on, fs_server, fs_status, fs_storage)
SELECT @now, @p_fs_act_user, @p_fs_checksum, @p_fs_client_web_access, @p_fs_file_name, @p_fs_file_size, @p_fs_folio_no,
  @p_fs_locator, @p_fs_mail_attachment_count, @p_fs_mail_sent_on, @p_fs_server, @p_fs_status, @p_fs_storage
WHERE @p_action = 'Add';
UPDATE Folios_Storage SET fs_act_date = @now, fs_act_user = @p_fs_act_user, fs_checksum = @p_fs_checksum,
  fs_client_web_access = @p_fs_client_web_access, fs_file_name = @p_fs_file_name, fs_file_size = @p_fs_file_size,
  fs_folio_no = @p_fs_folio_no, fs_locator = @p_fs_locator, fs_mail_attachment_count = @p_fs_mail_attachment_count,
  fs_mail_sent_on = @p_fs_mail_sent_on, fs_server = @p_fs_server, fs_status = @p_fs_status, fs_storage = @p_fs_storage
WHERE @p_action = 'Modify' AND fs_id = @p_fs_id;
