-- Stand-in for the database procedure: actions one bring-up of a debtor as p_tdl_act_user, whatever its action
-- date (kept in To_Do_List_Audit with audit action 'A'); error 50000 for a bring-up that is not open.
-- @p_tdl_item_no int
-- @p_tdl_act_user varchar
SELECT 'Bring-up ' || @p_tdl_item_no || ' was not found.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM To_Do_List WHERE tdl_item_no = @p_tdl_item_no);
INSERT INTO To_Do_List_Audit (tdl_item_no, tdl_act_date, tdl_act_user, tdl_client_web_access, tdl_details, tdl_est_time, tdl_limit_date,
  tdl_nxt_act, tdl_nxt_task, tdl_officer, tdl_ol_ref, tdl_orig_limit_date, tdl_orig_officer, tdl_override_template,
  tdl_owner, tdl_priority, tdl_ref_ind, tdl_ref_no, tdl_reminder_datetime, tdl_reminder_flag,
  tdl_audit_action, tdl_audit_date, tdl_audit_user)
SELECT tdl_item_no, tdl_act_date, tdl_act_user, tdl_client_web_access, tdl_details, tdl_est_time, tdl_limit_date,
  tdl_nxt_act, tdl_nxt_task, tdl_officer, tdl_ol_ref, tdl_orig_limit_date, tdl_orig_officer, tdl_override_template,
  tdl_owner, tdl_priority, tdl_ref_ind, tdl_ref_no, tdl_reminder_datetime, tdl_reminder_flag, 'A', strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @p_tdl_act_user
FROM To_Do_List WHERE tdl_item_no = @p_tdl_item_no;
DELETE FROM To_Do_List WHERE tdl_item_no = @p_tdl_item_no;
