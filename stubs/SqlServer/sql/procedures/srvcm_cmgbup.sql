-- Stand-in for the database procedure: raises the bring-ups of the recurring bring-ups that fall due up to
-- w_date (each occurrence after the last one raised, from rbu_start_da on, until rbu_end_da), numbered from
-- sequence 'TO', as w_login_user, and moves each recurring bring-up's rbu_last_act on to its last occurrence.
-- Returns the bring-ups raised, with the recurring bring-up (rbu_ID) each came from. A w_option other than 'G'
-- only lists them.
-- @w_login_user varchar
-- @w_date datetime
-- @w_option varchar
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('TO', 0);
SELECT nn_last AS "@w_first" FROM sys_NextNumbers WHERE nn_application = 'TO';
WITH RECURSIVE occ(id, due) AS (
  SELECT rbu_ID, CASE WHEN rbu_last_act IS NULL THEN strftime('%Y-%m-%d %H:%M:%f', rbu_start_da)
    ELSE strftime('%Y-%m-%d %H:%M:%f', rbu_last_act, '+' || (Recurring_Bringup.rbu_freq * CASE Recurring_Bringup.rbu_freq_ind WHEN 'W' THEN 7 ELSE 1 END)
      || CASE Recurring_Bringup.rbu_freq_ind WHEN 'M' THEN ' months' WHEN 'Y' THEN ' years' ELSE ' days' END) END
  FROM Recurring_Bringup WHERE rbu_freq > 0
  UNION ALL
  SELECT o.id, strftime('%Y-%m-%d %H:%M:%f', o.due, '+' || (r.rbu_freq * CASE r.rbu_freq_ind WHEN 'W' THEN 7 ELSE 1 END)
      || CASE r.rbu_freq_ind WHEN 'M' THEN ' months' WHEN 'Y' THEN ' years' ELSE ' days' END)
  FROM occ o JOIN Recurring_Bringup r ON r.rbu_ID = o.id WHERE o.due <= @w_date),
due AS (SELECT @w_first + row_number() OVER (ORDER BY o.due, o.id) AS item_no, o.due AS due_date, r.* FROM occ o
  JOIN Recurring_Bringup r ON r.rbu_ID = o.id WHERE o.due <= @w_date AND (r.rbu_end_da IS NULL OR o.due <= r.rbu_end_da))
INSERT INTO To_Do_List (tdl_item_no, tdl_act_date, tdl_act_user, tdl_client_web_access, tdl_details, tdl_est_time,
  tdl_limit_date, tdl_nxt_act, tdl_nxt_task, tdl_officer, tdl_ol_ref, tdl_orig_officer, tdl_override_template, tdl_owner,
  tdl_priority, tdl_ref_ind, tdl_ref_no, tdl_reminder_flag)
SELECT item_no, strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @w_login_user, 'N', rbu_details, rbu_est_time, due_date,
  rbu_nxt_act, rbu_nxt_task, rbu_officer, '', rbu_officer, '', rbu_officer, rbu_priority, rbu_file_ind, rbu_file_ref, 'N'
FROM due WHERE @w_option = 'G';
WITH RECURSIVE occ(id, due) AS (
  SELECT rbu_ID, CASE WHEN rbu_last_act IS NULL THEN strftime('%Y-%m-%d %H:%M:%f', rbu_start_da)
    ELSE strftime('%Y-%m-%d %H:%M:%f', rbu_last_act, '+' || (Recurring_Bringup.rbu_freq * CASE Recurring_Bringup.rbu_freq_ind WHEN 'W' THEN 7 ELSE 1 END)
      || CASE Recurring_Bringup.rbu_freq_ind WHEN 'M' THEN ' months' WHEN 'Y' THEN ' years' ELSE ' days' END) END
  FROM Recurring_Bringup WHERE rbu_freq > 0
  UNION ALL
  SELECT o.id, strftime('%Y-%m-%d %H:%M:%f', o.due, '+' || (r.rbu_freq * CASE r.rbu_freq_ind WHEN 'W' THEN 7 ELSE 1 END)
      || CASE r.rbu_freq_ind WHEN 'M' THEN ' months' WHEN 'Y' THEN ' years' ELSE ' days' END)
  FROM occ o JOIN Recurring_Bringup r ON r.rbu_ID = o.id WHERE o.due <= @w_date),
due AS (SELECT @w_first + row_number() OVER (ORDER BY o.due, o.id) AS item_no, o.due AS due_date, r.* FROM occ o
  JOIN Recurring_Bringup r ON r.rbu_ID = o.id WHERE o.due <= @w_date AND (r.rbu_end_da IS NULL OR o.due <= r.rbu_end_da))
SELECT item_no AS tdl_item_no, due_date AS tdl_limit_date, rbu_ID, rbu_officer AS tdl_officer, rbu_file_ind AS tdl_ref_ind,
  rbu_file_ref AS tdl_ref_no, rbu_details AS tdl_details
FROM due ORDER BY item_no;
WITH RECURSIVE occ(id, due) AS (
  SELECT rbu_ID, CASE WHEN rbu_last_act IS NULL THEN strftime('%Y-%m-%d %H:%M:%f', rbu_start_da)
    ELSE strftime('%Y-%m-%d %H:%M:%f', rbu_last_act, '+' || (Recurring_Bringup.rbu_freq * CASE Recurring_Bringup.rbu_freq_ind WHEN 'W' THEN 7 ELSE 1 END)
      || CASE Recurring_Bringup.rbu_freq_ind WHEN 'M' THEN ' months' WHEN 'Y' THEN ' years' ELSE ' days' END) END
  FROM Recurring_Bringup WHERE rbu_freq > 0
  UNION ALL
  SELECT o.id, strftime('%Y-%m-%d %H:%M:%f', o.due, '+' || (r.rbu_freq * CASE r.rbu_freq_ind WHEN 'W' THEN 7 ELSE 1 END)
      || CASE r.rbu_freq_ind WHEN 'M' THEN ' months' WHEN 'Y' THEN ' years' ELSE ' days' END)
  FROM occ o JOIN Recurring_Bringup r ON r.rbu_ID = o.id WHERE o.due <= @w_date),
due AS (SELECT @w_first + row_number() OVER (ORDER BY o.due, o.id) AS item_no, o.due AS due_date, r.* FROM occ o
  JOIN Recurring_Bringup r ON r.rbu_ID = o.id WHERE o.due <= @w_date AND (r.rbu_end_da IS NULL OR o.due <= r.rbu_end_da))
UPDATE Recurring_Bringup SET rbu_last_act = (SELECT max(due_date) FROM due WHERE due.rbu_ID = Recurring_Bringup.rbu_ID)
WHERE @w_option = 'G' AND rbu_ID IN (SELECT rbu_ID FROM due);
UPDATE sys_NextNumbers SET nn_last = max(nn_last, ifnull((SELECT max(tdl_item_no) FROM To_Do_List), 0)) WHERE nn_application = 'TO';
