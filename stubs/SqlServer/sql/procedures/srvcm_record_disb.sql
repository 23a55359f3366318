-- Stand-in for the database procedure: records a search's cost as a disbursement (type D) on matter w_matter
-- (error 50000 for an unknown matter) and returns its cost id in w_mc_id: expense type w_exp_typ, w_units at
-- w_amount with GST w_gst_paid, narrative w_details, author w_user, reference w_mc_ref_no, the provider in the
-- remarks, journal w_jrnl_no, dated w_ybd in period w_pno. w_disb_type, w_disb_bank, w_disb_supplier and
-- w_disb_payment_method (how the provider is paid) are not kept.
-- @w_action varchar
-- @w_disb_type varchar
-- @w_disb_bank varchar
-- @w_disb_supplier varchar
-- @w_disb_payment_method varchar
-- @w_exp_typ varchar
-- @w_matter int
-- @w_amount decimal
-- @w_gst_paid decimal
-- @w_act_user varchar
-- @w_details varchar
-- @w_jrnl_no varchar
-- @w_user varchar
-- @w_mc_ref_no varchar
-- @w_mc_remarks varchar
-- @w_units decimal
-- @w_ybd datetime
-- @w_pno int
-- @w_mc_id int OUTPUT
SELECT 'Matter ' || @w_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_matter);
INSERT INTO Cost_History (mc_matter, mc_tr_type, mc_exp_type, mc_units, mc_amount, mc_act_cost, mc_work_value, mc_gst_paid, mc_nar, mc_ppl,
  mc_ref_no, mc_remarks, mc_jrnl_no, mc_date, mc_ybd, mc_pno, mc_act_date, mc_act_user)
SELECT @w_matter, 'D', @w_exp_typ, @w_units, @w_amount, @w_amount, @w_amount, @w_gst_paid, @w_details, @w_user, @w_mc_ref_no, @w_mc_remarks,
  @w_jrnl_no, @w_ybd, @w_ybd, @w_pno, strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @w_act_user
WHERE @w_action = 'Add';
SELECT last_insert_rowid() AS "@w_mc_id" WHERE @w_action = 'Add';
