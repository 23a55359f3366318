-- Stand-in for the database procedure: deletes one file referral (and its unread marks) if its action date is
-- still the one read (error 50000 if not), recording it in the audit trail (AuditTrail, table File_Referrals).
-- @p_action varchar
-- @p_ref_act_date datetime
-- @p_ref_act_user varchar
-- @p_ref_id int
SELECT 'The file referral was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM File_Referrals WHERE ref_id = @p_ref_id AND ref_act_date = @p_ref_act_date);
INSERT INTO AuditTrail (at_table, at_id, at_key, at_date, at_user, at_action, at_field, at_old_value, at_new_value)
SELECT 'File_Referrals', ref_id, ref_file_ind || '/' || ref_file_no, strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @p_ref_act_user,
  'Delete', 'wt_referred_to', wt_referred_to, NULL FROM File_Referrals WHERE ref_id = @p_ref_id;
DELETE FROM File_Referrals_Unread WHERE refu_ref_id = @p_ref_id;
DELETE FROM File_Referrals WHERE ref_id = @p_ref_id;
