-- Stand-in for the database procedure: removes one bring-up if its action date is still the one read (error
-- 50000 if not), keeping it in To_Do_List_Audit with p_audit_action: 'A' when it was actioned (it then shows in
-- the searches that show actioned bring-ups), 'D' when deleted.
-- @p_action varchar
-- @p_tdl_act_date datetime
-- @p_tdl_act_user varchar
-- @p_tdl_item_no int
-- @p_audit_action varchar = 'D'
SELECT 'The bring-up was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM To_Do_List WHERE tdl_item_no = @p_tdl_item_no AND tdl_act_date = @p_tdl_act_date);
INSERT INTO To_Do_List_Audit (tdl_item_no, tdl_act_date, tdl_act_user, tdl_client_web_access, tdl_details, tdl_est_time, tdl_limit_date,
  tdl_nxt_act, tdl_nxt_task, tdl_officer, tdl_ol_ref, tdl_orig_limit_date, tdl_orig_officer, tdl_override_template,
  tdl_owner, tdl_priority, tdl_ref_ind, tdl_ref_no, tdl_reminder_datetime, tdl_reminder_flag,
  tdl_audit_action, tdl_audit_date, tdl_audit_user)
SELECT tdl_item_no, tdl_act_date, tdl_act_user, tdl_client_web_access, tdl_details, tdl_est_time, tdl_limit_date,
  tdl_nxt_act, tdl_nxt_task, tdl_officer, tdl_ol_ref, tdl_orig_limit_date, tdl_orig_officer, tdl_override_template,
  tdl_owner, tdl_priority, tdl_ref_ind, tdl_ref_no, tdl_reminder_datetime, tdl_reminder_flag, @p_audit_action, strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @p_tdl_act_user
FROM To_Do_List WHERE tdl_item_no = @p_tdl_item_no;
DELETE FROM To_Do_List WHERE tdl_item_no = @p_tdl_item_no;
