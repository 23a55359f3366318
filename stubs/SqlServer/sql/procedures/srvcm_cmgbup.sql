-- Stand-in for the database procedure: raises the bring-ups of the recurring bring-ups that fall due up to
-- w_date (each occurrence after the last one raised, from rbu_start_da on, until rbu_end_da), numbered from
-- sequence 'TO', as w_login_user, and moves each recurring bring-up's rbu_last_act on to its last occurrence.
-- Returns the bring-ups raised, with the recurring bring-up (rbu_ID) each came from. A w_option other than 'G'
-- only lists them.
-- @w_login_user varchar
-- @w_date datetime
-- @w_option varchar
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('TO', 0);
CREATE TEMP TABLE IF NOT EXISTS bringups_due (tdl_item_no int, tdl_limit_date datetime, rbu_ID int);
DELETE FROM bringups_due;
WITH RECURSIVE occ(id, due) AS (
  SELECT rbu_ID, CASE WHEN rbu_last_act IS NULL THEN strftime('%Y-%m-%d %H:%M:%f', rbu_start_da)
    ELSE strftime('%Y-%m-%d %H:%M:%f', rbu_last_act, '+' || (rbu_freq * CASE rbu_freq_ind WHEN 'W' THEN 7 ELSE 1 END)
      || CASE rbu_freq_ind WHEN 'M' THEN ' months' WHEN 'Y' THEN ' years' ELSE ' days' END) END
  FROM Recurring_Bringup WHERE rbu_freq > 0
  UNION ALL
  SELECT o.id, strftime('%Y-%m-%d %H:%M:%f', o.due, '+' || (r.rbu_freq * CASE r.rbu_freq_ind WHEN 'W' THEN 7 ELSE 1 END)
      || CASE r.rbu_freq_ind WHEN 'M' THEN ' months' WHEN 'Y' THEN ' years' ELSE ' days' END)
  FROM occ o JOIN Recurring_Bringup r ON r.rbu_ID = o.id WHERE o.due <= @w_date)
INSERT INTO bringups_due
SELECT (SELECT nn_last FROM sys_NextNumbers WHERE nn_application = 'TO') + row_number() OVER (ORDER BY o.due, o.id), o.due, o.id
FROM occ o JOIN Recurring_Bringup r ON r.rbu_ID = o.id WHERE o.due <= @w_date AND (r.rbu_end_da IS NULL OR o.due <= r.rbu_end_da);
INSERT INTO To_Do_List (tdl_item_no, tdl_act_date, tdl_act_user, tdl_client_web_access, tdl_details, tdl_est_time,
  tdl_limit_date, tdl_nxt_act, tdl_nxt_task, tdl_officer, tdl_ol_ref, tdl_orig_officer, tdl_override_template, tdl_owner,
  tdl_priority, tdl_ref_ind, tdl_ref_no, tdl_reminder_flag)
SELECT d.tdl_item_no, strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @w_login_user, 'N', r.rbu_details, r.rbu_est_time,
  d.tdl_limit_date, r.rbu_nxt_act, r.rbu_nxt_task, r.rbu_officer, '', r.rbu_officer, '', r.rbu_officer, r.rbu_priority,
  r.rbu_file_ind, r.rbu_file_ref, 'N'
FROM bringups_due d JOIN Recurring_Bringup r ON r.rbu_ID = d.rbu_ID WHERE @w_option = 'G';
SELECT d.tdl_item_no, d.tdl_limit_date, d.rbu_ID, r.rbu_officer AS tdl_officer, r.rbu_file_ind AS tdl_ref_ind,
  r.rbu_file_ref AS tdl_ref_no, r.rbu_details AS tdl_details
FROM bringups_due d JOIN Recurring_Bringup r ON r.rbu_ID = d.rbu_ID ORDER BY d.tdl_item_no;
UPDATE Recurring_Bringup SET rbu_last_act = (SELECT max(tdl_limit_date) FROM bringups_due d WHERE d.rbu_ID = Recurring_Bringup.rbu_ID)
WHERE @w_option = 'G' AND rbu_ID IN (SELECT rbu_ID FROM bringups_due);
UPDATE sys_NextNumbers SET nn_last = nn_last + (SELECT count(*) FROM bringups_due) WHERE nn_application = 'TO' AND @w_option = 'G';
