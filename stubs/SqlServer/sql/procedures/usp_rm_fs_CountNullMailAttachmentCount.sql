-- Stand-in for the database procedure: how many saved e-mails (msg, eml) on server p_server from record
-- p_starting_id on have no attachment count yet.
-- @p_server varchar
-- @p_starting_id int
SELECT count(*) FROM Folios_Storage
WHERE fs_server = @p_server AND fs_id >= @p_starting_id AND fs_mail_attachment_count IS NULL AND lower(fs_storage) IN ('msg', 'eml');
