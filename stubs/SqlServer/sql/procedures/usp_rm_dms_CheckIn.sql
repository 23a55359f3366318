-- Stand-in for the database procedure: checks a stored file back in as p_fs_act_user, with its new size (and
-- e-mail attachment count) and change date p_fs_act_date. Error 50000 when it is not checked out to that user.
-- @p_fs_id int
-- @p_fs_act_user varchar
-- @p_fs_act_date datetime
-- @p_fs_file_size bigint
-- @p_fs_mail_attachment_count int
SELECT 'The folio attachment is not checked out to ' || @p_fs_act_user || '.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Folios_Storage WHERE fs_id = @p_fs_id AND upper(fes_holder) = upper(@p_fs_act_user));
UPDATE Folios_Storage SET fes_holder = NULL, fes_location = NULL, fes_type = NULL, fes_date = NULL, fs_act_user = @p_fs_act_user,
  fs_act_date = @p_fs_act_date, fs_file_size = @p_fs_file_size, fs_mail_attachment_count = @p_fs_mail_attachment_count
WHERE fs_id = @p_fs_id;
