-- Stand-in for the database procedure: saves a trust requisition (keyed by its voucher number). p_action 'Add' inserts
-- it, its requisitioner and request time being the acting user and now; otherwise it updates the requisition if its
-- action date is still the one read (error 50000 if not). Its matter must exist.
-- @p_action varchar
-- @p_tr_abn_no varchar
-- @p_tr_tax_file_no varchar
-- @p_tr_act_date datetime
-- @p_tr_act_user varchar
-- @p_tr_amount decimal
-- @p_tr_bank_no varchar
-- @p_tr_details varchar
-- @p_tr_gst decimal
-- @p_tr_matter_no int
-- @p_tr_media varchar
-- @p_tr_pay_date datetime
-- @p_tr_pay_usr varchar
-- @p_tr_payee varchar
-- @p_tr_person_id varchar
-- @p_tr_reduce_mc_id int
-- @p_tr_reduce_to decimal
-- @p_tr_ref_no varchar
-- @p_tr_voucher_no int
-- @p_tr_type varchar
-- @p_tr_date_required datetime
-- @p_tr_instructions varchar
-- @p_tr_disb_code varchar
-- @p_tr_db_particulars varchar
-- @p_tr_db_analysis varchar
-- @p_tr_db_reference varchar
-- @p_tr_min int
-- @p_tr_fund_no varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Matter ' || @p_tr_matter_no || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_tr_matter_no);
SELECT 'The requisition was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Requisition WHERE tr_voucher_no = @p_tr_voucher_no AND tr_act_date = @p_tr_act_date);
INSERT INTO Requisition (tr_voucher_no, tr_abn_no, tr_act_date, tr_act_user, tr_amount, tr_bank_no, tr_date_required, tr_db_analysis,
  tr_db_particulars, tr_db_reference, tr_details, tr_disb_code, tr_fund_no, tr_gst, tr_ins_date, tr_ins_usr, tr_instructions, tr_matter_no,
  tr_media, tr_min, tr_pay_date, tr_pay_usr, tr_payee, tr_person_id, tr_reduce_mc_id, tr_reduce_to, tr_ref_no, tr_tax_file_no, tr_type)
SELECT @p_tr_voucher_no, @p_tr_abn_no, @now, @p_tr_act_user, @p_tr_amount, @p_tr_bank_no, @p_tr_date_required, @p_tr_db_analysis,
  @p_tr_db_particulars, @p_tr_db_reference, @p_tr_details, @p_tr_disb_code, @p_tr_fund_no, @p_tr_gst, @now, @p_tr_act_user,
  @p_tr_instructions, @p_tr_matter_no, @p_tr_media, @p_tr_min, @p_tr_pay_date, @p_tr_pay_usr, @p_tr_payee, @p_tr_person_id,
  @p_tr_reduce_mc_id, @p_tr_reduce_to, @p_tr_ref_no, @p_tr_tax_file_no, @p_tr_type
WHERE @p_action = 'Add';
UPDATE Requisition SET tr_abn_no = @p_tr_abn_no, tr_act_date = @now, tr_act_user = @p_tr_act_user, tr_amount = @p_tr_amount,
  tr_bank_no = @p_tr_bank_no, tr_date_required = @p_tr_date_required, tr_db_analysis = @p_tr_db_analysis,
  tr_db_particulars = @p_tr_db_particulars, tr_db_reference = @p_tr_db_reference, tr_details = @p_tr_details,
  tr_disb_code = @p_tr_disb_code, tr_fund_no = @p_tr_fund_no, tr_gst = @p_tr_gst, tr_instructions = @p_tr_instructions,
  tr_matter_no = @p_tr_matter_no, tr_media = @p_tr_media, tr_min = @p_tr_min, tr_pay_date = @p_tr_pay_date, tr_pay_usr = @p_tr_pay_usr,
  tr_payee = @p_tr_payee, tr_person_id = @p_tr_person_id, tr_reduce_mc_id = @p_tr_reduce_mc_id, tr_reduce_to = @p_tr_reduce_to,
  tr_ref_no = @p_tr_ref_no, tr_tax_file_no = @p_tr_tax_file_no, tr_type = @p_tr_type
WHERE @p_action <> 'Add' AND tr_voucher_no = @p_tr_voucher_no;
