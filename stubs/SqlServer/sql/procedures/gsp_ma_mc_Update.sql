-- Stand-in for the database procedure: saves one matter cost. p_action 'Add' inserts it (its matter must exist)
-- and returns the new id in p_mc_ID; 'Modify' updates the cost of p_mc_ID if its action date is still the one read
-- (error 50000 if not). Both stamp a new action date. p_mc_mrc_remarks (a recurring charge's remarks) is not kept.
-- @p_action varchar
-- @p_mc_act_cost decimal
-- @p_mc_act_date datetime
-- @p_mc_act_user varchar
-- @p_mc_amount decimal
-- @p_mc_audit_no int
-- @p_mc_bank_no varchar
-- @p_mc_bill_flag varchar
-- @p_mc_bill_seq int
-- @p_mc_binv varchar
-- @p_mc_calc_wip varchar
-- @p_mc_date datetime
-- @p_mc_exp_type varchar
-- @p_mc_flag varchar
-- @p_mc_gst_billed decimal
-- @p_mc_gst_flag varchar
-- @p_mc_gst_paid decimal
-- @p_mc_jrnl_no varchar
-- @p_mc_matter int
-- @p_mc_nar varchar
-- @p_mc_person_no varchar
-- @p_mc_pno int
-- @p_mc_ppl varchar
-- @p_mc_reduce_amt decimal
-- @p_mc_reduce_mc_id int
-- @p_mc_ref_no varchar
-- @p_mc_remarks varchar
-- @p_mc_scale_amount decimal
-- @p_mc_scale_units decimal
-- @p_mc_service_no int
-- @p_mc_source_no int
-- @p_mc_sys varchar
-- @p_mc_time_from int
-- @p_mc_time_to int
-- @p_mc_tr_type varchar
-- @p_mc_trf_matter int
-- @p_mc_units decimal
-- @p_mc_voucher int
-- @p_mc_work_unit varchar
-- @p_mc_work_value decimal
-- @p_mc_ybd datetime
-- @p_mc_ID int OUTPUT
-- @p_mc_mrc_remarks varchar = ''
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Matter ' || ifnull(@p_mc_matter, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_mc_matter);
SELECT 'The cost was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Cost_History WHERE mc_ID = @p_mc_ID AND mc_act_date = @p_mc_act_date);
INSERT INTO Cost_History (mc_act_cost, mc_act_date, mc_act_user, mc_amount, mc_audit_no, mc_bank_no, mc_bill_flag, mc_bill_seq,
  mc_binv, mc_calc_wip, mc_date, mc_exp_type, mc_flag, mc_gst_billed, mc_gst_flag, mc_gst_paid,
  mc_jrnl_no, mc_matter, mc_nar, mc_person_no, mc_pno, mc_ppl, mc_reduce_amt, mc_reduce_mc_id,
  mc_ref_no, mc_remarks, mc_scale_amount, mc_scale_units, mc_service_no, mc_source_no, mc_sys, mc_time_from,
  mc_time_to, mc_tr_type, mc_trf_matter, mc_units, mc_voucher, mc_work_unit, mc_work_value, mc_ybd)
SELECT @p_mc_act_cost, @now, @p_mc_act_user, @p_mc_amount, @p_mc_audit_no, @p_mc_bank_no, @p_mc_bill_flag, @p_mc_bill_seq,
  @p_mc_binv, @p_mc_calc_wip, @p_mc_date, @p_mc_exp_type, @p_mc_flag, @p_mc_gst_billed, @p_mc_gst_flag, @p_mc_gst_paid,
  @p_mc_jrnl_no, @p_mc_matter, @p_mc_nar, @p_mc_person_no, @p_mc_pno, @p_mc_ppl, @p_mc_reduce_amt, @p_mc_reduce_mc_id,
  @p_mc_ref_no, @p_mc_remarks, @p_mc_scale_amount, @p_mc_scale_units, @p_mc_service_no, @p_mc_source_no, @p_mc_sys, @p_mc_time_from,
  @p_mc_time_to, @p_mc_tr_type, @p_mc_trf_matter, @p_mc_units, @p_mc_voucher, @p_mc_work_unit, @p_mc_work_value, @p_mc_ybd
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_mc_ID" WHERE @p_action = 'Add';
UPDATE Cost_History SET mc_act_cost = @p_mc_act_cost, mc_act_date = @now, mc_act_user = @p_mc_act_user, mc_amount = @p_mc_amount, mc_audit_no = @p_mc_audit_no,
  mc_bank_no = @p_mc_bank_no, mc_bill_flag = @p_mc_bill_flag, mc_bill_seq = @p_mc_bill_seq, mc_binv = @p_mc_binv, mc_calc_wip = @p_mc_calc_wip,
  mc_date = @p_mc_date, mc_exp_type = @p_mc_exp_type, mc_flag = @p_mc_flag, mc_gst_billed = @p_mc_gst_billed, mc_gst_flag = @p_mc_gst_flag,
  mc_gst_paid = @p_mc_gst_paid, mc_jrnl_no = @p_mc_jrnl_no, mc_matter = @p_mc_matter, mc_nar = @p_mc_nar, mc_person_no = @p_mc_person_no,
  mc_pno = @p_mc_pno, mc_ppl = @p_mc_ppl, mc_reduce_amt = @p_mc_reduce_amt, mc_reduce_mc_id = @p_mc_reduce_mc_id, mc_ref_no = @p_mc_ref_no,
  mc_remarks = @p_mc_remarks, mc_scale_amount = @p_mc_scale_amount, mc_scale_units = @p_mc_scale_units, mc_service_no = @p_mc_service_no, mc_source_no = @p_mc_source_no,
  mc_sys = @p_mc_sys, mc_time_from = @p_mc_time_from, mc_time_to = @p_mc_time_to, mc_tr_type = @p_mc_tr_type, mc_trf_matter = @p_mc_trf_matter,
  mc_units = @p_mc_units, mc_voucher = @p_mc_voucher, mc_work_unit = @p_mc_work_unit, mc_work_value = @p_mc_work_value, mc_ybd = @p_mc_ybd
WHERE @p_action = 'Modify' AND mc_ID = @p_mc_ID;
