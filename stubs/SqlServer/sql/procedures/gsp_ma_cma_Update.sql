-- Stand-in for the database procedure: saves one matter. p_action 'Add' inserts it under p_cma_matter (the next
-- number after the highest when 0), with its control record, and returns the number; 'Modify' updates it
-- if its action date is still the one read (error 50000 if not). Both stamp a new action date and user.
-- @p_action varchar
-- @p_cma_account_to varchar
-- @p_cma_act_date datetime
-- @p_cma_act_user varchar
-- @p_cma_alert_flag varchar
-- @p_cma_arch_no varchar
-- @p_cma_bc_no varchar
-- @p_cma_bill_entity varchar
-- @p_cma_bill_key varchar
-- @p_cma_bill_type varchar
-- @p_cma_calc_fid varchar
-- @p_cma_chg_type varchar
-- @p_cma_client varchar
-- @p_cma_client_ref varchar
-- @p_cma_client_web_access varchar
-- @p_cma_collection varchar
-- @p_cma_commission varchar
-- @p_cma_contact_id varchar
-- @p_cma_contact_no varchar
-- @p_cma_date_cl datetime
-- @p_cma_date_op datetime
-- @p_cma_dd_date datetime
-- @p_cma_dd_last_pay_date varchar
-- @p_cma_dd_notice_date varchar
-- @p_cma_dd_payment_remarks varchar
-- @p_cma_dd_repayments varchar
-- @p_cma_deb_flag varchar
-- @p_cma_desc varchar
-- @p_cma_destroy_date datetime
-- @p_cma_destroy_date_actual datetime
-- @p_cma_details7 varchar
-- @p_cma_disb_lim decimal(15,2)
-- @p_cma_est_bill_date datetime
-- @p_cma_est_fee decimal(15,2)
-- @p_cma_ext_desc varchar
-- @p_cma_gst_exempt varchar
-- @p_cma_install_amt varchar
-- @p_cma_int_date varchar
-- @p_cma_limit_date datetime
-- @p_cma_location varchar
-- @p_cma_master int
-- @p_cma_matter int OUTPUT
-- @p_cma_missing varchar
-- @p_cma_mop varchar
-- @p_cma_office varchar
-- @p_cma_op_ref varchar
-- @p_cma_orig_deb varchar
-- @p_cma_partner varchar
-- @p_cma_payment_remarks varchar
-- @p_cma_plan_date varchar
-- @p_cma_ppl varchar
-- @p_cma_refer_by varchar
-- @p_cma_refer_type varchar
-- @p_cma_review_date varchar
-- @p_cma_scale varchar
-- @p_cma_sec_level varchar
-- @p_cma_security varchar
-- @p_cma_security_details varchar
-- @p_cma_size varchar
-- @p_cma_status varchar
-- @p_cma_trf_matter varchar
-- @p_cma_trt_bank varchar
-- @p_cma_upfront_payment varchar
-- @p_cma_wip_limit decimal(15,2)
-- @p_cma_work_typ varchar
-- @p_cma_dd_mop varchar
-- @p_cma_dd_int_type varchar
-- @p_cma_dd_freq varchar
-- @p_cma_bill_freq varchar
-- @p_cma_fee_basis varchar
-- @p_cma_paralegal varchar
-- @p_cma_quantum decimal(15,2)
-- @p_cma_retain varchar
-- @p_cma_security_type varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The matter was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_cma_matter AND cma_act_date = @p_cma_act_date);
SELECT (SELECT ifnull(max(cma_matter), 0) + 1 FROM Matter) AS "@p_cma_matter"
WHERE @p_action = 'Add' AND ifnull(@p_cma_matter, 0) = 0;
INSERT INTO Matter (cma_matter, cma_act_date, cma_act_user, cma_account_to, cma_alert_flag, cma_arch_no,
  cma_bc_no, cma_bill_entity, cma_bill_key, cma_bill_type, cma_calc_fid, cma_chg_type, cma_client,
  cma_client_ref, cma_client_web_access, cma_collection, cma_commission, cma_contact_id, cma_contact_no,
  cma_date_cl, cma_date_op, cma_dd_date, cma_dd_last_pay_date, cma_dd_notice_date, cma_dd_payment_remarks,
  cma_dd_repayments, cma_deb_flag, cma_desc, cma_destroy_date, cma_destroy_date_actual, cma_details7,
  cma_disb_lim, cma_est_bill_date, cma_est_fee, cma_ext_desc, cma_gst_exempt, cma_install_amt, cma_int_date,
  cma_limit_date, cma_location, cma_master, cma_missing, cma_mop, cma_office, cma_op_ref, cma_orig_deb,
  cma_partner, cma_payment_remarks, cma_plan_date, cma_ppl, cma_refer_by, cma_refer_type, cma_review_date,
  cma_scale, cma_sec_level, cma_security, cma_security_details, cma_size, cma_status, cma_trf_matter,
  cma_trt_bank, cma_upfront_payment, cma_wip_limit, cma_work_typ, cma_dd_mop, cma_dd_int_type, cma_dd_freq,
  cma_bill_freq, cma_fee_basis, cma_paralegal, cma_quantum, cma_retain, cma_security_type)
SELECT @p_cma_matter, @now, @p_cma_act_user, @p_cma_account_to, @p_cma_alert_flag, @p_cma_arch_no, @p_cma_bc_no,
  @p_cma_bill_entity, @p_cma_bill_key, @p_cma_bill_type, @p_cma_calc_fid, @p_cma_chg_type, @p_cma_client,
  @p_cma_client_ref, @p_cma_client_web_access, @p_cma_collection, @p_cma_commission, @p_cma_contact_id,
  @p_cma_contact_no, @p_cma_date_cl, @p_cma_date_op, @p_cma_dd_date, @p_cma_dd_last_pay_date,
  @p_cma_dd_notice_date, @p_cma_dd_payment_remarks, @p_cma_dd_repayments, @p_cma_deb_flag, @p_cma_desc,
  @p_cma_destroy_date, @p_cma_destroy_date_actual, @p_cma_details7, @p_cma_disb_lim, @p_cma_est_bill_date,
  @p_cma_est_fee, @p_cma_ext_desc, @p_cma_gst_exempt, @p_cma_install_amt, @p_cma_int_date, @p_cma_limit_date,
  @p_cma_location, @p_cma_master, @p_cma_missing, @p_cma_mop, @p_cma_office, @p_cma_op_ref, @p_cma_orig_deb,
  @p_cma_partner, @p_cma_payment_remarks, @p_cma_plan_date, @p_cma_ppl, @p_cma_refer_by, @p_cma_refer_type,
  @p_cma_review_date, @p_cma_scale, @p_cma_sec_level, @p_cma_security, @p_cma_security_details, @p_cma_size,
  @p_cma_status, @p_cma_trf_matter, @p_cma_trt_bank, @p_cma_upfront_payment, @p_cma_wip_limit, @p_cma_work_typ,
  @p_cma_dd_mop, @p_cma_dd_int_type, @p_cma_dd_freq, @p_cma_bill_freq, @p_cma_fee_basis, @p_cma_paralegal,
  @p_cma_quantum, @p_cma_retain, @p_cma_security_type
WHERE @p_action = 'Add';
INSERT OR IGNORE INTO MatterControl (cmac_matter) SELECT @p_cma_matter WHERE @p_action = 'Add';
UPDATE Matter SET cma_act_date = @now, cma_act_user = @p_cma_act_user, cma_account_to = @p_cma_account_to,
  cma_alert_flag = @p_cma_alert_flag, cma_arch_no = @p_cma_arch_no, cma_bc_no = @p_cma_bc_no,
  cma_bill_entity = @p_cma_bill_entity, cma_bill_key = @p_cma_bill_key, cma_bill_type = @p_cma_bill_type,
  cma_calc_fid = @p_cma_calc_fid, cma_chg_type = @p_cma_chg_type, cma_client = @p_cma_client,
  cma_client_ref = @p_cma_client_ref, cma_client_web_access = @p_cma_client_web_access,
  cma_collection = @p_cma_collection, cma_commission = @p_cma_commission, cma_contact_id = @p_cma_contact_id,
  cma_contact_no = @p_cma_contact_no, cma_date_cl = @p_cma_date_cl, cma_date_op = @p_cma_date_op,
  cma_dd_date = @p_cma_dd_date, cma_dd_last_pay_date = @p_cma_dd_last_pay_date,
  cma_dd_notice_date = @p_cma_dd_notice_date, cma_dd_payment_remarks = @p_cma_dd_payment_remarks,
  cma_dd_repayments = @p_cma_dd_repayments, cma_deb_flag = @p_cma_deb_flag, cma_desc = @p_cma_desc,
  cma_destroy_date = @p_cma_destroy_date, cma_destroy_date_actual = @p_cma_destroy_date_actual,
  cma_details7 = @p_cma_details7, cma_disb_lim = @p_cma_disb_lim, cma_est_bill_date = @p_cma_est_bill_date,
  cma_est_fee = @p_cma_est_fee, cma_ext_desc = @p_cma_ext_desc, cma_gst_exempt = @p_cma_gst_exempt,
  cma_install_amt = @p_cma_install_amt, cma_int_date = @p_cma_int_date, cma_limit_date = @p_cma_limit_date,
  cma_location = @p_cma_location, cma_master = @p_cma_master, cma_missing = @p_cma_missing, cma_mop = @p_cma_mop,
  cma_office = @p_cma_office, cma_op_ref = @p_cma_op_ref, cma_orig_deb = @p_cma_orig_deb,
  cma_partner = @p_cma_partner, cma_payment_remarks = @p_cma_payment_remarks, cma_plan_date = @p_cma_plan_date,
  cma_ppl = @p_cma_ppl, cma_refer_by = @p_cma_refer_by, cma_refer_type = @p_cma_refer_type,
  cma_review_date = @p_cma_review_date, cma_scale = @p_cma_scale, cma_sec_level = @p_cma_sec_level,
  cma_security = @p_cma_security, cma_security_details = @p_cma_security_details, cma_size = @p_cma_size,
  cma_status = @p_cma_status, cma_trf_matter = @p_cma_trf_matter, cma_trt_bank = @p_cma_trt_bank,
  cma_upfront_payment = @p_cma_upfront_payment, cma_wip_limit = @p_cma_wip_limit, cma_work_typ = @p_cma_work_typ,
  cma_dd_mop = @p_cma_dd_mop, cma_dd_int_type = @p_cma_dd_int_type, cma_dd_freq = @p_cma_dd_freq,
  cma_bill_freq = @p_cma_bill_freq, cma_fee_basis = @p_cma_fee_basis, cma_paralegal = @p_cma_paralegal,
  cma_quantum = @p_cma_quantum, cma_retain = @p_cma_retain, cma_security_type = @p_cma_security_type
WHERE @p_action = 'Modify' AND cma_matter = @p_cma_matter;
