-- Stand-in for the database procedure: saves one file referral. p_action 'Add' inserts it (insert date and user
-- as the action's) and returns its id in p_ref_id; 'Modify' updates it if its action date is still the one read
-- (error 50000 if not). Both stamp a new action date, take the reason's description from parameter type RF and
-- mark the referral unread for each resource of p_wt_referred_to (comma-separated) that did not have it before, and
-- record the save in the audit trail (AuditTrail, table File_Referrals, keyed by file as usp_rm_ref_AuditByFile reads it).
-- @p_action varchar
-- @p_ref_act_date datetime
-- @p_ref_act_user varchar
-- @p_ref_file_ind varchar
-- @p_ref_file_no varchar
-- @p_ref_id int OUTPUT
-- @p_ref_issue_type varchar
-- @p_ref_letter_of_instruction varchar
-- @p_ref_reason varchar
-- @p_ref_remarks varchar
-- @p_ref_priority int
-- @p_ref_last_referred_by varchar
-- @p_ref_last_referred_date datetime
-- @p_wt_referred_to varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The file referral was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM File_Referrals WHERE ref_id = @p_ref_id AND ref_act_date = @p_ref_act_date);
SELECT ifnull(wt_referred_to, '') AS "@before" FROM File_Referrals WHERE ref_id = @p_ref_id AND @p_action = 'Modify';
SELECT '' AS "@before" WHERE @p_action = 'Add';
SELECT (SELECT Par_Descript FROM Parameters WHERE Par_Type = 'RF' AND Par_Code = @p_ref_reason) AS "@reason_desc";
INSERT INTO File_Referrals (ref_act_date, ref_act_user, ref_file_ind, ref_file_no, ref_ins_date, ref_ins_user, ref_issue_type,
  ref_last_referred_by, ref_last_referred_date, ref_letter_of_instruction, ref_priority, ref_reason, ref_remarks, wt_ref_reason_desc, wt_referred_to)
SELECT @now, @p_ref_act_user, @p_ref_file_ind, @p_ref_file_no, @now, @p_ref_act_user, @p_ref_issue_type, @p_ref_last_referred_by,
  @p_ref_last_referred_date, @p_ref_letter_of_instruction, @p_ref_priority, @p_ref_reason, @p_ref_remarks, @reason_desc, @p_wt_referred_to
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_ref_id" WHERE @p_action = 'Add';
UPDATE File_Referrals SET ref_act_date = @now, ref_act_user = @p_ref_act_user, ref_file_ind = @p_ref_file_ind, ref_file_no = @p_ref_file_no,
  ref_issue_type = @p_ref_issue_type, ref_last_referred_by = @p_ref_last_referred_by, ref_last_referred_date = @p_ref_last_referred_date,
  ref_letter_of_instruction = @p_ref_letter_of_instruction, ref_priority = @p_ref_priority, ref_reason = @p_ref_reason,
  ref_remarks = @p_ref_remarks, wt_ref_reason_desc = @reason_desc, wt_referred_to = @p_wt_referred_to
WHERE @p_action = 'Modify' AND ref_id = @p_ref_id;
WITH RECURSIVE split(res, rest) AS (
  SELECT '', ifnull(@p_wt_referred_to, '') || ','
  UNION ALL SELECT trim(substr(rest, 1, instr(rest, ',') - 1)), substr(rest, instr(rest, ',') + 1) FROM split WHERE rest <> ''
)
INSERT OR IGNORE INTO File_Referrals_Unread (refu_ref_id, refu_res_no)
SELECT @p_ref_id, res FROM split WHERE res <> '' AND instr(',' || replace(@before, ' ', '') || ',', ',' || res || ',') = 0;
INSERT INTO AuditTrail (at_table, at_id, at_key, at_date, at_user, at_action, at_field, at_old_value, at_new_value)
VALUES ('File_Referrals', @p_ref_id, @p_ref_file_ind || '/' || @p_ref_file_no, @now, @p_ref_act_user, @p_action, 'wt_referred_to', @before, @p_wt_referred_to);
