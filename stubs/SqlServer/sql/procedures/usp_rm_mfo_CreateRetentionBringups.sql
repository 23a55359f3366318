-- Stand-in for the database procedure: puts the folios of p_tdl_ref_nos (folio numbers, comma separated) under
-- retention p_retention (mfo_retention_type) and gives each a bring-up (tdl_ref_ind 'F', the folio as tdl_ref_no)
-- for the delegated user p_tdl_officer with the instructions p_tdl_details, due today, numbered from sequence 'TO'.
-- Error 50000 when a number is not a folio or no delegated user is given.
-- @p_tdl_officer varchar
-- @p_retention varchar
-- @p_tdl_details varchar
-- @p_tdl_act_user varchar
-- @p_tdl_ref_nos varchar
SELECT 'No delegated user was given.' AS "@error" WHERE trim(ifnull(@p_tdl_officer, '')) = '';
CREATE TEMP TABLE IF NOT EXISTS retention_folios (n integer PRIMARY KEY AUTOINCREMENT, folio_no int);
DELETE FROM temp.retention_folios;
WITH RECURSIVE split(no, rest) AS (
  SELECT NULL, ifnull(@p_tdl_ref_nos, '') || ','
  UNION ALL SELECT trim(substr(rest, 1, instr(rest, ',') - 1)), substr(rest, instr(rest, ',') + 1) FROM split WHERE rest <> ''
)
INSERT INTO temp.retention_folios (folio_no) SELECT DISTINCT CAST(no AS integer) FROM split WHERE ifnull(no, '') <> '';
SELECT 'Folio ' || folio_no || ' does not exist.' AS "@error" FROM temp.retention_folios
WHERE folio_no NOT IN (SELECT Folio_No FROM Matter_Folios) LIMIT 1;
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('TO', 0);
INSERT INTO To_Do_List (tdl_item_no, tdl_act_date, tdl_act_user, tdl_client_web_access, tdl_details, tdl_est_time, tdl_limit_date,
  tdl_nxt_act, tdl_nxt_task, tdl_officer, tdl_ol_ref, tdl_orig_limit_date, tdl_orig_officer, tdl_override_template, tdl_owner, tdl_priority,
  tdl_ref_ind, tdl_ref_no, tdl_reminder_flag)
SELECT (SELECT nn_last FROM sys_NextNumbers WHERE nn_application = 'TO') + row_number() OVER (ORDER BY n), @now, @p_tdl_act_user, 'N',
  @p_tdl_details, 0, date('now', 'localtime') || ' 00:00:00.000', '', '', @p_tdl_officer, '', date('now', 'localtime') || ' 00:00:00.000',
  @p_tdl_officer, '', @p_tdl_act_user, 0, 'F', CAST(folio_no AS text), 'N'
FROM temp.retention_folios;
UPDATE sys_NextNumbers SET nn_last = nn_last + (SELECT count(*) FROM temp.retention_folios) WHERE nn_application = 'TO';
UPDATE Matter_Folios SET mfo_retention_type = @p_retention, mfo_act_date = @now, mfo_act_user = @p_tdl_act_user
WHERE Folio_No IN (SELECT folio_no FROM temp.retention_folios);
