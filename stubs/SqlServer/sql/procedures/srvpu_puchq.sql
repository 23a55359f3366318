-- Stand-in for the database procedure: pays an anticipated disbursement (w_mc_reduce_mc_id, a matter cost of type 'AD'
-- whose action date must still be w_mc_act_date): a new voucher (next number of sequence VN, returned in
-- p_new_voucher) for the supplier on bank w_payc_bank_no with one allocation to the cost's matter, and the cost is
-- reduced to w_reduce_to_amt. With a cheque number the voucher is paid at once (balances and trust ledger move as for
-- any payment). A payment over the amount outstanding is only warned about (p_warning, nothing saved) unless
-- p_skipWarnings. Returns the new voucher, then its print data.
-- @w_login_user varchar
-- @w_mc_act_date datetime
-- @w_mc_reduce_mc_id int
-- @w_payc_bank_no varchar
-- @w_fund_no varchar
-- @w_payc_date datetime
-- @w_supplier varchar
-- @w_cm_name varchar
-- @w_payc_ref_no varchar
-- @w_payc_details varchar
-- @w_payc_amount decimal
-- @w_nett_amount decimal
-- @w_gst decimal
-- @w_payc_chq_no int
-- @w_payc_manual varchar
-- @w_payc_due_dat datetime
-- @w_reduce_to_amt decimal
-- @w_office varchar
-- @p_new_voucher int OUTPUT
-- @p_skipWarnings bit = 0
-- @p_warning varchar OUTPUT
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", @w_payc_date AS "@pay_date", NULL AS "@p_new_voucher", '' AS "@p_warning", 0 AS "@go";
SELECT 'The anticipated disbursement was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Cost_History WHERE mc_ID = @w_mc_reduce_mc_id AND mc_tr_type = 'AD' AND mc_act_date = @w_mc_act_date);
SELECT 'Bank ' || ifnull(@w_payc_bank_no, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Bank WHERE bk_bank = @w_payc_bank_no);
SELECT 'The payment of ' || @w_payc_amount || ' is more than the ' || (mc_amount - ifnull(mc_reduce_amt, 0))
  || ' outstanding on the anticipated disbursement.' AS "@p_warning"
FROM Cost_History WHERE mc_ID = @w_mc_reduce_mc_id AND @w_payc_amount > mc_amount - ifnull(mc_reduce_amt, 0);
SELECT 1 AS "@go" WHERE @p_warning = '' OR @p_skipWarnings;
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('VN', 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'VN' AND @go = 1;
SELECT nn_last AS "@p_new_voucher" FROM sys_NextNumbers WHERE nn_application = 'VN' AND @go = 1;
INSERT INTO Voucher (csp_id, csp_act_date, csp_act_usr, csp_amount, csp_bank_no, csp_chq_no, csp_client, csp_date, csp_details,
  csp_due_dat, csp_gst_paid, csp_manual, csp_payee, csp_ref_no, csp_voucher, csp_office)
SELECT @p_new_voucher, @now, @w_login_user, @w_payc_amount, @w_payc_bank_no, 0, @w_supplier, @w_payc_date, @w_payc_details,
  @w_payc_due_dat, @w_gst, @w_payc_manual, @w_cm_name, coalesce(nullif(@w_payc_ref_no, ''), CAST(@p_new_voucher AS text)),
  @p_new_voucher, @w_office
WHERE @go = 1;
INSERT INTO Voucher_Allocations (payd_act_dat, payd_act_usr, payd_amount, payd_bank_no, payd_date, payd_details, payd_exp_typ,
  payd_fund_no, payd_gst_paid, payd_matter, payd_reduce_amt, payd_reduce_mc_id, payd_ref_no, payd_tr_type, payd_voucher)
SELECT @now, @w_login_user, @w_payc_amount, @w_payc_bank_no, @w_payc_date, mc_nar, mc_exp_type, ifnull(@w_fund_no, ''), @w_gst,
  mc_matter, mc_amount - @w_reduce_to_amt, mc_ID, @w_payc_ref_no, 'D', @p_new_voucher
FROM Cost_History WHERE mc_ID = @w_mc_reduce_mc_id AND @go = 1;
UPDATE Cost_History SET mc_reduce_amt = mc_amount - @w_reduce_to_amt, mc_voucher = @p_new_voucher, mc_bank_no = @w_payc_bank_no,
  mc_act_date = @now, mc_act_user = @w_login_user
WHERE mc_ID = @w_mc_reduce_mc_id AND @go = 1;
CREATE TEMP TABLE IF NOT EXISTS paying (csp_id int, chq_no int, amount decimal);
DELETE FROM temp.paying;
INSERT INTO temp.paying SELECT @p_new_voucher, @w_payc_chq_no, @w_payc_amount WHERE @go = 1 AND ifnull(@w_payc_chq_no, 0) <> 0;
UPDATE Bank SET bk_cash_balance = bk_cash_balance - (SELECT sum(amount) FROM temp.paying), bk_accrual_balance = bk_accrual_balance - (SELECT sum(amount) FROM temp.paying)
WHERE bk_bank = @w_payc_bank_no AND EXISTS (SELECT 1 FROM temp.paying);
INSERT INTO Trust_History (mt_act_date, mt_act_user, mt_amount, mt_bnk_no, mt_date, mt_fund_no, mt_gst, mt_matter, mt_name, mt_nar,
  mt_person_no, mt_ref_no, mt_sys, mt_tr_type, mt_voucher)
SELECT @now, @w_login_user, a.payd_amount, a.payd_bank_no, @pay_date, a.payd_fund_no, a.payd_gst_paid, a.payd_matter, @w_cm_name,
  a.payd_details, @w_supplier, p.chq_no, 'CP', 'P', a.payd_voucher
FROM temp.paying p JOIN Voucher_Allocations a ON a.payd_voucher = p.csp_id AND a.payd_bank_no = @w_payc_bank_no
JOIN Bank b ON b.bk_bank = a.payd_bank_no WHERE b.bk_type = 1;
UPDATE Voucher SET csp_chq_no = @w_payc_chq_no, csp_paid_date = @pay_date, csp_paid_amount = csp_amount
WHERE csp_id IN (SELECT csp_id FROM temp.paying);
SELECT csp_voucher, csp_bank_no, csp_chq_no, csp_amount FROM Voucher WHERE csp_id = @p_new_voucher;
SELECT v.csp_bank_no AS bank_no, b.bk_name AS bank_name, v.csp_voucher AS voucher, v.csp_chq_no AS cheque_no, v.csp_date AS date,
  v.csp_payee AS payee, v.csp_amount AS amount, v.csp_gst_paid AS gst, v.csp_details AS details, a.payd_matter AS matter
FROM Voucher v JOIN Bank b ON b.bk_bank = v.csp_bank_no
JOIN Voucher_Allocations a ON a.payd_bank_no = v.csp_bank_no AND a.payd_voucher = v.csp_voucher
WHERE v.csp_id = @p_new_voucher;
