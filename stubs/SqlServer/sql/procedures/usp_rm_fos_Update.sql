-- Stand-in for the database procedure: records that the mail of hash p_fos_checksum, sent on p_fos_email_sent_date,
-- was filed as folio p_fos_folio_no (p_action 'I') or taken off it (any other action) by p_ins_user, for the
-- Outlook sync of the mail.
-- @p_action varchar
-- @p_ins_user varchar
-- @p_fos_checksum varchar
-- @p_fos_folio_no int
-- @p_fos_email_sent_date datetime
INSERT INTO Folios_Outlook_Sync (fos_action, fos_checksum, fos_folio_no, fos_email_sent_date, fos_ins_user, fos_ins_date)
VALUES (@p_action, @p_fos_checksum, @p_fos_folio_no, @p_fos_email_sent_date, @p_ins_user, strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime'));
