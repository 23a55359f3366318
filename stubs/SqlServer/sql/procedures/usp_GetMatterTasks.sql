-- Stand-in for the database procedure: the tasks of matter MatterId that client web user UserId sees (none unless
-- it sees the matter, fn_GetMatterIdsByUser): its bring-ups open to client web access, those still open and those
-- actioned (To_Do_List_Audit 'A') as done, each with its due date, task and details, ordered by due date (those
-- without one last) and number (MatterTaskDto).
-- @MatterId int
-- @UserId varchar
CREATE TEMP TABLE IF NOT EXISTS matter_tasks (DueDate datetime, Description varchar, SortOrder varchar, Done bit);
DELETE FROM temp.matter_tasks;
INSERT INTO temp.matter_tasks
SELECT tdl_limit_date, trim(ifnull(tdl_nxt_task, '') || ' ' || ifnull(tdl_details, '')),
  ifnull(strftime('%Y%m%d', tdl_limit_date), '99999999') || printf('%010d', tdl_item_no), done
FROM (SELECT tdl_item_no, tdl_limit_date, tdl_nxt_task, tdl_details, tdl_ref_ind, tdl_ref_no, tdl_client_web_access, 0 AS done FROM To_Do_List
      UNION ALL SELECT tdl_item_no, tdl_limit_date, tdl_nxt_task, tdl_details, tdl_ref_ind, tdl_ref_no, tdl_client_web_access, 1
      FROM To_Do_List_Audit WHERE tdl_audit_action = 'A')
WHERE tdl_ref_ind = 'M' AND tdl_ref_no = CAST(@MatterId AS varchar) AND tdl_client_web_access = 'Y'
  AND @MatterId IN (SELECT ID FROM dbo.fn_GetMatterIdsByUser(@UserId));
SELECT DueDate, Description, SortOrder, Done FROM temp.matter_tasks ORDER BY SortOrder;
