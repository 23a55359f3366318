-- Stand-in for the database procedure: the mail filings (and removals) recorded since user p_user's Outlook mail was
-- last kept in step (re_outlook_sync_date; all while it never was), oldest first: the mail's hash, sending date,
-- the folio and the action.
-- @p_user varchar
SELECT fos_checksum, fos_folio_no, fos_action, fos_email_sent_date FROM Folios_Outlook_Sync
WHERE fos_ins_date > ifnull((SELECT re_outlook_sync_date FROM Resources WHERE re_res_no = @p_user), '')
ORDER BY fos_id;
