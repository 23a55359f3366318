-- Stand-in for the database procedure: adds an abridged file note: a notes register ('X') folio of file
-- (w_file_ind, w_file_no) numbered from sequence 'FO', written on w_date by w_note_author with text w_note, and
-- when w_create_bup is 'Y' a bring-up of that file for w_bup_officer (next event w_bup_event) due w_bup_date,
-- numbered from sequence 'TO'. Returns both numbers (w_item_no 0 without a bring-up). Error 50000 for an empty
-- note or a matter that does not exist.
-- @w_login_user varchar
-- @w_file_ind varchar
-- @w_file_no int
-- @w_date datetime
-- @w_note_author varchar
-- @w_note varchar
-- @w_create_bup varchar
-- @w_bup_officer varchar
-- @w_bup_event varchar
-- @w_bup_details varchar
-- @w_bup_date datetime
-- @w_folio_no int OUTPUT
-- @w_item_no int OUTPUT
SELECT 'The note is empty.' AS "@error" WHERE trim(ifnull(@w_note, '')) = '';
SELECT 'Matter ' || @w_file_no || ' was not found.' AS "@error"
WHERE @w_file_ind = 'M' AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_file_no);
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", 0 AS "@w_item_no";
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('FO', 0), ('TO', 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'FO' OR (nn_application = 'TO' AND @w_create_bup = 'Y');
SELECT nn_last AS "@w_folio_no" FROM sys_NextNumbers WHERE nn_application = 'FO';
SELECT nn_last AS "@w_item_no" FROM sys_NextNumbers WHERE nn_application = 'TO' AND @w_create_bup = 'Y';
INSERT INTO Matter_Folios (Folio_No, mfo_act_date, mfo_act_user, mfo_author, mfo_client_web_access, mfo_date_crt, mfo_date_sr,
  mfo_discoverable, mfo_file_ind, mfo_importance, mfo_matter, mfo_orig_fol, mfo_orig_fol_no, mfo_print, mfo_privileged,
  mfo_reg_type, mfo_retention_type, mfo_sec_level, mfo_ver_no, mfo_text_word7)
VALUES (@w_folio_no, @now, @w_login_user, @w_note_author, 'N', @w_date, @w_date, 'N', @w_file_ind, 'N', @w_file_no, 'Y', 0, 'N',
  'N', 'X', 'U', '', 1, @w_note);
INSERT INTO To_Do_List (tdl_item_no, tdl_act_date, tdl_act_user, tdl_client_web_access, tdl_details, tdl_est_time, tdl_limit_date,
  tdl_nxt_act, tdl_nxt_task, tdl_officer, tdl_ol_ref, tdl_orig_officer, tdl_override_template, tdl_owner, tdl_priority,
  tdl_ref_ind, tdl_ref_no, tdl_reminder_flag)
SELECT @w_item_no, @now, @w_login_user, 'N', @w_bup_details, 0, @w_bup_date, @w_bup_event, '', @w_bup_officer, '',
  @w_bup_officer, '', @w_login_user, 0, @w_file_ind, CAST(@w_file_no AS text), 'N'
WHERE @w_create_bup = 'Y';
