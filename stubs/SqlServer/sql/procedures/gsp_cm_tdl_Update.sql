-- Stand-in for the database procedure: saves one bring-up. p_action 'Add' inserts it under its number, or under
-- the next number of sequence 'TO' when it has none yet (0 or less); 'Modify' updates it if its action date is
-- still the one read (error 50000 if not). Both return the number and the new action date.
-- @p_action varchar
-- @p_tdl_act_date datetime OUTPUT
-- @p_tdl_client_web_access varchar
-- @p_tdl_item_no int OUTPUT
-- @p_tdl_act_user varchar
-- @p_tdl_details varchar
-- @p_tdl_limit_date datetime
-- @p_tdl_nxt_act varchar
-- @p_tdl_nxt_task varchar
-- @p_tdl_orig_officer varchar
-- @p_tdl_orig_limit_date datetime
-- @p_tdl_officer varchar
-- @p_tdl_ol_ref varchar
-- @p_tdl_priority int
-- @p_tdl_ref_ind varchar
-- @p_tdl_ref_no varchar
-- @p_tdl_est_time decimal
-- @p_tdl_owner varchar
-- @p_tdl_override_template varchar
-- @p_tdl_reminder_datetime datetime
-- @p_tdl_reminder_flag varchar
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', tdl_act_date, '+1 second') FROM To_Do_List WHERE tdl_item_no = @p_tdl_item_no AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'The bring-up was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM To_Do_List WHERE tdl_item_no = @p_tdl_item_no AND tdl_act_date = @p_tdl_act_date);
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('TO', 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'TO' AND @p_action = 'Add' AND @p_tdl_item_no <= 0;
SELECT nn_last AS "@p_tdl_item_no" FROM sys_NextNumbers WHERE nn_application = 'TO' AND @p_action = 'Add' AND @p_tdl_item_no <= 0;
INSERT INTO To_Do_List (tdl_item_no, tdl_act_date, tdl_act_user, tdl_client_web_access, tdl_details, tdl_est_time,
  tdl_limit_date, tdl_nxt_act, tdl_nxt_task, tdl_officer, tdl_ol_ref, tdl_orig_limit_date, tdl_orig_officer,
  tdl_override_template, tdl_owner, tdl_priority, tdl_ref_ind, tdl_ref_no, tdl_reminder_datetime, tdl_reminder_flag)
SELECT @p_tdl_item_no, @now, @p_tdl_act_user, @p_tdl_client_web_access, @p_tdl_details, @p_tdl_est_time,
  @p_tdl_limit_date, @p_tdl_nxt_act, @p_tdl_nxt_task, @p_tdl_officer, @p_tdl_ol_ref, @p_tdl_orig_limit_date,
  @p_tdl_orig_officer, @p_tdl_override_template, @p_tdl_owner, @p_tdl_priority, @p_tdl_ref_ind, @p_tdl_ref_no,
  @p_tdl_reminder_datetime, @p_tdl_reminder_flag
WHERE @p_action = 'Add';
UPDATE To_Do_List SET tdl_act_date = @now, tdl_act_user = @p_tdl_act_user, tdl_client_web_access = @p_tdl_client_web_access,
  tdl_details = @p_tdl_details, tdl_est_time = @p_tdl_est_time, tdl_limit_date = @p_tdl_limit_date,
  tdl_nxt_act = @p_tdl_nxt_act, tdl_nxt_task = @p_tdl_nxt_task, tdl_officer = @p_tdl_officer, tdl_ol_ref = @p_tdl_ol_ref,
  tdl_orig_limit_date = @p_tdl_orig_limit_date, tdl_orig_officer = @p_tdl_orig_officer,
  tdl_override_template = @p_tdl_override_template, tdl_owner = @p_tdl_owner, tdl_priority = @p_tdl_priority,
  tdl_ref_ind = @p_tdl_ref_ind, tdl_ref_no = @p_tdl_ref_no, tdl_reminder_datetime = @p_tdl_reminder_datetime,
  tdl_reminder_flag = @p_tdl_reminder_flag
WHERE @p_action = 'Modify' AND tdl_item_no = @p_tdl_item_no;
SELECT @now AS "@p_tdl_act_date";
