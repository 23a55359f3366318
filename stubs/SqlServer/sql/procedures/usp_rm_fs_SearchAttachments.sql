-- Stand-in for the database procedure: the records of the stored files of the folios of one file (p_file_ind,
-- p_file_no) written between the two dates, made from template p_template_type (mfo_type; empty for any).
-- @p_file_ind varchar
-- @p_file_no int
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_template_type varchar
SELECT fs_id, fs_act_date, fs_checksum, fs_client_web_access, fs_file_name, fs_file_size, fs_folio_no, fs_locator,
  fs_mail_attachment_count, fs_mail_sent_on, fs_server, fs_status, fs_storage
FROM Folios_Storage
WHERE fs_folio_no IN (SELECT Folio_No FROM Matter_Folios WHERE mfo_file_ind = @p_file_ind AND mfo_matter = @p_file_no
  AND mfo_date_crt >= @p_date_from AND mfo_date_crt <= @p_date_to AND (ifnull(@p_template_type, '') = '' OR mfo_type = @p_template_type))
ORDER BY fs_id;
