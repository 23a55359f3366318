-- Stand-in for the database procedure: saves one allocation of a voucher. p_action 'Add' inserts it; 'Modify' updates
-- the allocation of p_payd_id if its action date is still the one read (error 50000 if not). Its voucher must exist
-- and be unpaid; an allocation to a matter needs a matter that exists.
-- @p_action varchar
-- @p_payd_act_dat datetime
-- @p_payd_act_usr varchar
-- @p_payd_amount decimal
-- @p_payd_audit_no int
-- @p_payd_bank_no varchar
-- @p_payd_date datetime
-- @p_payd_details varchar
-- @p_payd_exp_typ varchar
-- @p_payd_fund_no varchar
-- @p_payd_gl_acct varchar
-- @p_payd_gst_paid decimal
-- @p_payd_id int
-- @p_payd_matter int
-- @p_payd_min int
-- @p_payd_od_ind varchar
-- @p_payd_pno int
-- @p_payd_po_id int
-- @p_payd_reduce_amt decimal
-- @p_payd_reduce_mc_id int
-- @p_payd_ref_no varchar
-- @p_payd_tr_type varchar
-- @p_payd_voucher int
-- @p_payd_ybd datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Voucher ' || @p_payd_voucher || ' of bank ' || ifnull(@p_payd_bank_no, '') || ' does not exist or has been paid.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Voucher WHERE csp_voucher = @p_payd_voucher AND csp_bank_no = @p_payd_bank_no AND csp_chq_no = 0);
SELECT 'Matter ' || @p_payd_matter || ' does not exist.' AS "@error"
WHERE ifnull(@p_payd_matter, 0) <> 0 AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_payd_matter);
SELECT 'The voucher allocation was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Voucher_Allocations WHERE payd_ID = @p_payd_id AND payd_act_dat = @p_payd_act_dat);
INSERT INTO Voucher_Allocations (payd_act_dat, payd_act_usr, payd_amount, payd_audit_no, payd_bank_no, payd_date, payd_details,
  payd_exp_typ, payd_fund_no, payd_gl_acct, payd_gst_paid, payd_matter, payd_min, payd_od_ind, payd_pno, payd_po_id,
  payd_reduce_amt, payd_reduce_mc_id, payd_ref_no, payd_tr_type, payd_voucher, payd_ybd)
SELECT @now, @p_payd_act_usr, @p_payd_amount, @p_payd_audit_no, @p_payd_bank_no, @p_payd_date, @p_payd_details,
  @p_payd_exp_typ, @p_payd_fund_no, @p_payd_gl_acct, @p_payd_gst_paid, @p_payd_matter, @p_payd_min, @p_payd_od_ind, @p_payd_pno,
  @p_payd_po_id, @p_payd_reduce_amt, @p_payd_reduce_mc_id, @p_payd_ref_no, @p_payd_tr_type, @p_payd_voucher, @p_payd_ybd
WHERE @p_action = 'Add';
UPDATE Voucher_Allocations SET payd_act_dat = @now, payd_act_usr = @p_payd_act_usr, payd_amount = @p_payd_amount,
  payd_audit_no = @p_payd_audit_no, payd_bank_no = @p_payd_bank_no, payd_date = @p_payd_date, payd_details = @p_payd_details,
  payd_exp_typ = @p_payd_exp_typ, payd_fund_no = @p_payd_fund_no, payd_gl_acct = @p_payd_gl_acct, payd_gst_paid = @p_payd_gst_paid,
  payd_matter = @p_payd_matter, payd_min = @p_payd_min, payd_od_ind = @p_payd_od_ind, payd_pno = @p_payd_pno, payd_po_id = @p_payd_po_id,
  payd_reduce_amt = @p_payd_reduce_amt, payd_reduce_mc_id = @p_payd_reduce_mc_id, payd_ref_no = @p_payd_ref_no,
  payd_tr_type = @p_payd_tr_type, payd_voucher = @p_payd_voucher, payd_ybd = @p_payd_ybd
WHERE @p_action = 'Modify' AND payd_ID = @p_payd_id;
