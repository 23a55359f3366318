-- Stand-in for the database procedure: moves author w_old_res_no to work unit w_new_wu (re_office) from
-- w_new_eff_date under resource number w_new_res_no: the author's record, copied under the new number when it differs
-- (the old record then ends, re_date_terminated, on the effective date), takes the new work unit (the old one kept in
-- re_old_office), phone, extension, mobile, location, position, supervisor (re_ppl) and effective date. Error 50000
-- when the old resource does not exist; a new number already taken fails as a duplicate.
-- @w_old_res_no varchar
-- @w_new_wu varchar
-- @w_new_phone_no varchar
-- @w_new_ext_no varchar
-- @w_new_mob_phone varchar
-- @w_new_location varchar
-- @w_new_position varchar
-- @w_new_ppl varchar
-- @w_new_eff_date datetime
-- @w_new_res_no varchar
-- @w_login_user varchar
SELECT 'Resource ' || ifnull(@w_old_res_no, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @w_old_res_no);
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", re_office AS "@old_wu" FROM Resources WHERE re_res_no = @w_old_res_no;
INSERT INTO Resources (re_res_no, re_descript, re_sdescript, re_type, re_office, re_email_address, re_password, re_p_method,
  re_password_expiry, re_system_access, re_act_rate, re_bc, re_chg_rate, re_client_no, re_date_pwc, re_fte, re_limit, re_limit_po,
  re_old_act_rate, re_old_chg_rate, re_old_type, re_outlooktasks_override, re_remarks, re_scan_op_no, re_sync_emails)
SELECT @w_new_res_no, re_descript, re_sdescript, re_type, re_office, re_email_address, re_password, re_p_method,
  re_password_expiry, re_system_access, re_act_rate, re_bc, re_chg_rate, re_client_no, re_date_pwc, re_fte, re_limit, re_limit_po,
  re_old_act_rate, re_old_chg_rate, re_old_type, re_outlooktasks_override, re_remarks, re_scan_op_no, re_sync_emails
FROM Resources WHERE re_res_no = @w_old_res_no AND @w_new_res_no <> @w_old_res_no;
UPDATE Resources SET re_old_office = @old_wu, re_office = @w_new_wu, re_phone_no = @w_new_phone_no, re_ext_no = @w_new_ext_no,
  re_mob_phone = @w_new_mob_phone, re_location = @w_new_location, re_position = @w_new_position, re_ppl = @w_new_ppl,
  re_eff_date = @w_new_eff_date, re_act_usr = @w_login_user, re_act_date = @now
WHERE re_res_no = @w_new_res_no;
UPDATE Resources SET re_date_terminated = @w_new_eff_date, re_act_usr = @w_login_user, re_act_date = @now
WHERE re_res_no = @w_old_res_no AND @w_new_res_no <> @w_old_res_no;
