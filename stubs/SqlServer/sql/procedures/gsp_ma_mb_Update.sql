-- Stand-in for the database procedure: saves one debtors journal entry. 'Add' inserts it and applies it to its bill
-- (mb_apply_inv of the matter): the bill's balance moves by the amount (a debit adds, a credit takes off); 'Modify'
-- updates the entry of p_mb_id if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_mb_act_date datetime
-- @p_mb_act_user varchar
-- @p_mb_amount decimal
-- @p_mb_amount_gst_exempt decimal = NULL
-- @p_mb_amount_gst_free decimal = NULL
-- @p_mb_apply_inv varchar
-- @p_mb_audit_no int
-- @p_mb_bank_no varchar
-- @p_mb_bill_seq int
-- @p_mb_billing_entity varchar
-- @p_mb_date datetime
-- @p_mb_deb_ac varchar
-- @p_mb_flag varchar
-- @p_mb_gl_acct varchar
-- @p_mb_id int
-- @p_mb_jrnl_no varchar
-- @p_mb_matter int
-- @p_mb_nar varchar
-- @p_mb_person_no varchar
-- @p_mb_pno int
-- @p_mb_prec_no int
-- @p_mb_ref_no varchar
-- @p_mb_sys varchar
-- @p_mb_tr_type varchar
-- @p_mb_trf_matter int
-- @p_mb_voucher int
-- @p_mb_ybd datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Bill ' || ifnull(@p_mb_apply_inv, '') || ' of matter ' || @p_mb_matter || ' does not exist.' AS "@error"
WHERE @p_action = 'Add' AND NOT EXISTS (SELECT 1 FROM OpenItem WHERE moi_matter = @p_mb_matter AND moi_ref_no = @p_mb_apply_inv);
SELECT 'The debtors transaction was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Bill_History WHERE mb_ID = @p_mb_id AND mb_act_date = @p_mb_act_date);
INSERT INTO Bill_History (mb_act_date, mb_act_user, mb_amount, mb_apply_inv, mb_audit_no, mb_bank_no, mb_bill_seq, mb_billing_entity,
  mb_date, mb_deb_ac, mb_flag, mb_gl_acct, mb_jrnl_no, mb_matter, mb_nar, mb_person_no, mb_pno, mb_prec_no, mb_ref_no, mb_sys,
  mb_tr_type, mb_trf_matter, mb_voucher, mb_ybd)
SELECT @now, @p_mb_act_user, @p_mb_amount, @p_mb_apply_inv, @p_mb_audit_no, @p_mb_bank_no, @p_mb_bill_seq, @p_mb_billing_entity,
  @p_mb_date, @p_mb_deb_ac, @p_mb_flag, @p_mb_gl_acct, @p_mb_jrnl_no, @p_mb_matter, @p_mb_nar, @p_mb_person_no, @p_mb_pno,
  @p_mb_prec_no, @p_mb_ref_no, @p_mb_sys, @p_mb_tr_type, @p_mb_trf_matter, @p_mb_voucher, @p_mb_ybd
WHERE @p_action = 'Add';
UPDATE OpenItem SET moi_balance = moi_balance + @p_mb_amount,
  moi_total_debits = ifnull(moi_total_debits, 0) + max(@p_mb_amount, 0), moi_total_credits = ifnull(moi_total_credits, 0) - min(@p_mb_amount, 0)
WHERE @p_action = 'Add' AND moi_matter = @p_mb_matter AND moi_ref_no = @p_mb_apply_inv;
UPDATE Bill_History SET mb_act_date = @now, mb_act_user = @p_mb_act_user, mb_date = @p_mb_date, mb_deb_ac = @p_mb_deb_ac,
  mb_flag = @p_mb_flag, mb_gl_acct = @p_mb_gl_acct, mb_jrnl_no = @p_mb_jrnl_no, mb_nar = @p_mb_nar, mb_pno = @p_mb_pno, mb_ybd = @p_mb_ybd
WHERE @p_action = 'Modify' AND mb_ID = @p_mb_id;
