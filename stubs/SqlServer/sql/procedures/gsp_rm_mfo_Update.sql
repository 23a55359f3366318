-- Stand-in for the database procedure: saves one folio of the register. p_action 'Add' inserts it under its
-- number, or under the next number of sequence 'FO' when it has none yet (0 or less), returning the number;
-- 'Modify' updates it if its action date is still the one read (error 50000 if not). Both stamp the action date
-- and user; p_mfo_text_word7 is the folio's text.
-- @p_action varchar
-- @p_folio_no int OUTPUT
-- @p_mfo_act_date datetime
-- @p_mfo_act_user varchar
-- @p_mfo_archive_directory varchar
-- @p_mfo_author varchar
-- @p_mfo_client_web_access varchar
-- @p_mfo_date_crt datetime
-- @p_mfo_date_sr datetime
-- @p_mfo_date_trf datetime
-- @p_mfo_discoverable varchar
-- @p_mfo_event varchar
-- @p_mfo_event_task varchar
-- @p_mfo_event_type varchar
-- @p_mfo_file_ind varchar
-- @p_mfo_importance varchar
-- @p_mfo_matter int
-- @p_mfo_memo_amount decimal
-- @p_mfo_milestone_flag varchar
-- @p_mfo_orig_fol varchar
-- @p_mfo_print varchar
-- @p_mfo_privileged varchar
-- @p_mfo_reg_type varchar
-- @p_mfo_ret_date datetime
-- @p_mfo_sec_level varchar
-- @p_mfo_status varchar
-- @p_mfo_text_word7 varchar
-- @p_mfo_time int
-- @p_mfo_to_from varchar
-- @p_mfo_type varchar
-- @p_mfo_part_no int
-- @p_mfo_orig_fol_no int
-- @p_mfo_ver_no int
-- @p_mfo_based_on_fol_no int
-- @p_mfo_info_type varchar
-- @p_mfo_ref_no varchar
-- @p_mfo_date_disclosed datetime
-- @p_mfo_retention_type varchar
-- @p_mfo_disclosed varchar
-- @p_mfo_destroyed varchar
-- @p_mfo_destroyed_user varchar
-- @p_mfo_date_destroyed datetime
-- @p_mfo_location varchar
-- @p_mfo_Signature_status varchar
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', mfo_act_date, '+1 second') FROM Matter_Folios WHERE Folio_No = @p_folio_no AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'The folio was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Matter_Folios WHERE Folio_No = @p_folio_no AND mfo_act_date = @p_mfo_act_date);
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('FO', 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'FO' AND @p_action = 'Add' AND ifnull(@p_folio_no, 0) <= 0;
SELECT nn_last AS "@p_folio_no" FROM sys_NextNumbers WHERE nn_application = 'FO' AND @p_action = 'Add' AND ifnull(@p_folio_no, 0) <= 0;
INSERT INTO Matter_Folios (Folio_No, mfo_act_date, mfo_act_user, mfo_archive_directory, mfo_author,
  mfo_client_web_access, mfo_date_crt, mfo_date_sr, mfo_date_trf, mfo_discoverable, mfo_event, mfo_event_task,
  mfo_event_type, mfo_file_ind, mfo_importance, mfo_matter, mfo_memo_amount, mfo_milestone_flag, mfo_orig_fol,
  mfo_print, mfo_privileged, mfo_reg_type, mfo_ret_date, mfo_sec_level, mfo_status, mfo_text_word7, mfo_time,
  mfo_to_from, mfo_type, mfo_part_no, mfo_orig_fol_no, mfo_ver_no, mfo_based_on_fol_no, mfo_info_type, mfo_ref_no,
  mfo_date_disclosed, mfo_retention_type, mfo_disclosed, mfo_destroyed, mfo_destroyed_user, mfo_date_destroyed,
  mfo_location, mfo_signature_status)
SELECT @p_folio_no, @now, @p_mfo_act_user, @p_mfo_archive_directory, @p_mfo_author, @p_mfo_client_web_access,
  @p_mfo_date_crt, @p_mfo_date_sr, @p_mfo_date_trf, @p_mfo_discoverable, @p_mfo_event, @p_mfo_event_task,
  @p_mfo_event_type, @p_mfo_file_ind, @p_mfo_importance, @p_mfo_matter, @p_mfo_memo_amount, @p_mfo_milestone_flag,
  @p_mfo_orig_fol, @p_mfo_print, @p_mfo_privileged, @p_mfo_reg_type, @p_mfo_ret_date, @p_mfo_sec_level, @p_mfo_status,
  @p_mfo_text_word7, @p_mfo_time, @p_mfo_to_from, @p_mfo_type, @p_mfo_part_no, @p_mfo_orig_fol_no, @p_mfo_ver_no,
  @p_mfo_based_on_fol_no, @p_mfo_info_type, @p_mfo_ref_no, @p_mfo_date_disclosed, @p_mfo_retention_type,
  @p_mfo_disclosed, @p_mfo_destroyed, @p_mfo_destroyed_user, @p_mfo_date_destroyed, @p_mfo_location,
  @p_mfo_Signature_status
WHERE @p_action = 'Add';
UPDATE Matter_Folios SET mfo_act_date = @now, mfo_act_user = @p_mfo_act_user,
  mfo_archive_directory = @p_mfo_archive_directory, mfo_author = @p_mfo_author,
  mfo_client_web_access = @p_mfo_client_web_access, mfo_date_crt = @p_mfo_date_crt, mfo_date_sr = @p_mfo_date_sr,
  mfo_date_trf = @p_mfo_date_trf, mfo_discoverable = @p_mfo_discoverable, mfo_event = @p_mfo_event,
  mfo_event_task = @p_mfo_event_task, mfo_event_type = @p_mfo_event_type, mfo_file_ind = @p_mfo_file_ind,
  mfo_importance = @p_mfo_importance, mfo_matter = @p_mfo_matter, mfo_memo_amount = @p_mfo_memo_amount,
  mfo_milestone_flag = @p_mfo_milestone_flag, mfo_orig_fol = @p_mfo_orig_fol, mfo_print = @p_mfo_print,
  mfo_privileged = @p_mfo_privileged, mfo_reg_type = @p_mfo_reg_type, mfo_ret_date = @p_mfo_ret_date,
  mfo_sec_level = @p_mfo_sec_level, mfo_status = @p_mfo_status, mfo_text_word7 = @p_mfo_text_word7,
  mfo_time = @p_mfo_time, mfo_to_from = @p_mfo_to_from, mfo_type = @p_mfo_type, mfo_part_no = @p_mfo_part_no,
  mfo_orig_fol_no = @p_mfo_orig_fol_no, mfo_ver_no = @p_mfo_ver_no, mfo_based_on_fol_no = @p_mfo_based_on_fol_no,
  mfo_info_type = @p_mfo_info_type, mfo_ref_no = @p_mfo_ref_no, mfo_date_disclosed = @p_mfo_date_disclosed,
  mfo_retention_type = @p_mfo_retention_type, mfo_disclosed = @p_mfo_disclosed, mfo_destroyed = @p_mfo_destroyed,
  mfo_destroyed_user = @p_mfo_destroyed_user, mfo_date_destroyed = @p_mfo_date_destroyed,
  mfo_location = @p_mfo_location, mfo_signature_status = @p_mfo_Signature_status
WHERE @p_action = 'Modify' AND Folio_No = @p_folio_no;
