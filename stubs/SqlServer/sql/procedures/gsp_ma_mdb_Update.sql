-- Stand-in for the database procedure: saves the draft bill of a matter (one a matter). p_action 'Add' inserts
-- it (error 2627 if the matter has one already); 'Modify' updates it if its action date is still the one read;
-- any other action saves nothing. Error 50000 when the date differs, the draft bill no longer exists or the
-- matter does not exist. Both stamp a new action date.
-- @p_action varchar
-- @p_mdb_act_user varchar
-- @p_mdb_act_date datetime
-- @p_mdb_bill_entity varchar
-- @p_mdb_bill_opt varchar
-- @p_mdb_date datetime
-- @p_mdb_date_disb datetime
-- @p_mdb_date_on_bill datetime
-- @p_mdb_disbursement decimal(15,2)
-- @p_mdb_fee decimal(15,2)
-- @p_mdb_fee_nar7 varchar
-- @p_mdb_final varchar
-- @p_mdb_gst decimal(15,2)
-- @p_mdb_instructions varchar
-- @p_mdb_matter_no int
-- @p_mdb_print varchar
-- @p_mdb_ref_no varchar
-- @p_mdb_trust_cr decimal(15,2)
-- @p_mdb_print_trust varchar
-- @p_mdb_raise_transfer varchar
-- @p_mdb_raise_refund varchar
-- @p_mdb_prop_fee decimal(15,2)
-- @p_mdb_prop_inc_gst varchar
-- @p_mdb_prop_disbursement decimal(15,2)
-- @p_mdb_bill_basis varchar
-- @p_mdb_fee_nar_rtf varbinary
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The draft bill was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM DraftBill WHERE mdb_matter_no = @p_mdb_matter_no AND (@p_mdb_act_date IS NULL OR mdb_act_date = @p_mdb_act_date));
SELECT 'Matter ' || ifnull(@p_mdb_matter_no, '') || ' does not exist.' AS "@error"
WHERE @p_action IN ('Add', 'Modify') AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_mdb_matter_no);
INSERT INTO DraftBill (mdb_matter_no, mdb_act_date, mdb_act_user, mdb_bill_entity, mdb_bill_opt, mdb_date,
  mdb_date_disb, mdb_date_on_bill, mdb_disbursement, mdb_fee, mdb_fee_nar7, mdb_final, mdb_gst, mdb_instructions,
  mdb_print, mdb_ref_no, mdb_trust_cr, mdb_print_trust, mdb_raise_transfer, mdb_raise_refund, mdb_prop_fee,
  mdb_prop_inc_gst, mdb_prop_disbursement, mdb_bill_basis, mdb_fee_nar_rtf)
SELECT @p_mdb_matter_no, @now, @p_mdb_act_user, @p_mdb_bill_entity, @p_mdb_bill_opt, @p_mdb_date,
  @p_mdb_date_disb, @p_mdb_date_on_bill, @p_mdb_disbursement, @p_mdb_fee, @p_mdb_fee_nar7, @p_mdb_final,
  @p_mdb_gst, @p_mdb_instructions, @p_mdb_print, @p_mdb_ref_no, @p_mdb_trust_cr, @p_mdb_print_trust,
  @p_mdb_raise_transfer, @p_mdb_raise_refund, @p_mdb_prop_fee, @p_mdb_prop_inc_gst, @p_mdb_prop_disbursement,
  @p_mdb_bill_basis, @p_mdb_fee_nar_rtf WHERE @p_action = 'Add';
UPDATE DraftBill SET mdb_act_date = @now, mdb_act_user = @p_mdb_act_user, mdb_bill_entity = @p_mdb_bill_entity,
  mdb_bill_opt = @p_mdb_bill_opt, mdb_date = @p_mdb_date, mdb_date_disb = @p_mdb_date_disb,
  mdb_date_on_bill = @p_mdb_date_on_bill, mdb_disbursement = @p_mdb_disbursement, mdb_fee = @p_mdb_fee,
  mdb_fee_nar7 = @p_mdb_fee_nar7, mdb_final = @p_mdb_final, mdb_gst = @p_mdb_gst,
  mdb_instructions = @p_mdb_instructions, mdb_print = @p_mdb_print, mdb_ref_no = @p_mdb_ref_no,
  mdb_trust_cr = @p_mdb_trust_cr, mdb_print_trust = @p_mdb_print_trust,
  mdb_raise_transfer = @p_mdb_raise_transfer, mdb_raise_refund = @p_mdb_raise_refund,
  mdb_prop_fee = @p_mdb_prop_fee, mdb_prop_inc_gst = @p_mdb_prop_inc_gst,
  mdb_prop_disbursement = @p_mdb_prop_disbursement, mdb_bill_basis = @p_mdb_bill_basis,
  mdb_fee_nar_rtf = @p_mdb_fee_nar_rtf
WHERE @p_action = 'Modify' AND mdb_matter_no = @p_mdb_matter_no;
