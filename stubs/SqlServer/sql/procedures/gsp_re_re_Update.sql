-- Stand-in for the database procedure: saves one resource (Resources). p_action 'Add' inserts it, any other action
-- updates row p_re_id if its action date is still p_re_act_date (error 50000 if not); both stamp the action date.
-- @p_action varchar
-- @p_re_act_date datetime
-- @p_re_act_rate decimal
-- @p_re_act_usr varchar
-- @p_re_bc int
-- @p_re_chg_rate decimal
-- @p_re_client_no varchar
-- @p_re_date_pwc datetime
-- @p_re_date_terminated datetime
-- @p_re_descript varchar
-- @p_re_eff_date datetime
-- @p_re_email_address varchar
-- @p_re_ext_no varchar
-- @p_re_id int
-- @p_re_limit int
-- @p_re_limit_po int
-- @p_re_location varchar
-- @p_re_mob_phone varchar
-- @p_re_office varchar
-- @p_re_old_act_rate decimal
-- @p_re_old_chg_rate decimal
-- @p_re_old_office varchar
-- @p_re_old_type varchar
-- @p_re_password varchar
-- @p_re_phone_no varchar
-- @p_re_position varchar
-- @p_re_ppl varchar
-- @p_re_remarks varchar
-- @p_re_res_no varchar
-- @p_re_scan_op_no int
-- @p_re_sdescript varchar
-- @p_re_system_access varchar
-- @p_re_type varchar
-- @p_re_fte decimal
-- @p_re_outlooktasks_override varchar
-- @p_re_2fa_secret varchar
-- @p_re_sync_emails varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The resource was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Resources WHERE re_id = @p_re_id AND re_act_date IS @p_re_act_date);
INSERT INTO Resources (re_act_rate, re_act_usr, re_bc, re_chg_rate, re_client_no, re_date_pwc, re_date_terminated,
  re_descript, re_eff_date, re_email_address, re_ext_no, re_limit, re_limit_po, re_location, re_mob_phone, re_office,
  re_old_act_rate, re_old_chg_rate, re_old_office, re_old_type, re_password, re_phone_no, re_position, re_ppl,
  re_remarks, re_res_no, re_scan_op_no, re_sdescript, re_system_access, re_type, re_fte, re_outlooktasks_override,
  re_2fa_secret, re_sync_emails, re_act_date)
SELECT @p_re_act_rate, @p_re_act_usr, @p_re_bc, @p_re_chg_rate, @p_re_client_no, @p_re_date_pwc,
  @p_re_date_terminated, @p_re_descript, @p_re_eff_date, @p_re_email_address, @p_re_ext_no, @p_re_limit,
  @p_re_limit_po, @p_re_location, @p_re_mob_phone, @p_re_office, @p_re_old_act_rate, @p_re_old_chg_rate,
  @p_re_old_office, @p_re_old_type, @p_re_password, @p_re_phone_no, @p_re_position, @p_re_ppl, @p_re_remarks,
  @p_re_res_no, @p_re_scan_op_no, @p_re_sdescript, @p_re_system_access, @p_re_type, @p_re_fte,
  @p_re_outlooktasks_override, @p_re_2fa_secret, @p_re_sync_emails, @now WHERE @p_action = 'Add';
UPDATE Resources SET re_act_rate = @p_re_act_rate, re_act_usr = @p_re_act_usr, re_bc = @p_re_bc, re_chg_rate =
  @p_re_chg_rate, re_client_no = @p_re_client_no, re_date_pwc = @p_re_date_pwc, re_date_terminated =
  @p_re_date_terminated, re_descript = @p_re_descript, re_eff_date = @p_re_eff_date, re_email_address =
  @p_re_email_address, re_ext_no = @p_re_ext_no, re_limit = @p_re_limit, re_limit_po = @p_re_limit_po, re_location =
  @p_re_location, re_mob_phone = @p_re_mob_phone, re_office = @p_re_office, re_old_act_rate = @p_re_old_act_rate,
  re_old_chg_rate = @p_re_old_chg_rate, re_old_office = @p_re_old_office, re_old_type = @p_re_old_type, re_password =
  @p_re_password, re_phone_no = @p_re_phone_no, re_position = @p_re_position, re_ppl = @p_re_ppl, re_remarks =
  @p_re_remarks, re_res_no = @p_re_res_no, re_scan_op_no = @p_re_scan_op_no, re_sdescript = @p_re_sdescript,
  re_system_access = @p_re_system_access, re_type = @p_re_type, re_fte = @p_re_fte, re_outlooktasks_override =
  @p_re_outlooktasks_override, re_2fa_secret = @p_re_2fa_secret, re_sync_emails = @p_re_sync_emails, re_act_date =
  @now
WHERE @p_action <> 'Add' AND re_id = @p_re_id;
