-- Stand-in for the database procedure: cancels a bank's cheque: every voucher it paid is unpaid again, as
-- srvcp_cpcnl does for one voucher.
-- @w_login_user varchar
-- @w_bank_no varchar
-- @w_chq_no int
-- @w_reason varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Cheque ' || @w_chq_no || ' of bank ' || ifnull(@w_bank_no, '') || ' paid no voucher.' AS "@error"
WHERE ifnull(@w_chq_no, 0) = 0 OR NOT EXISTS (SELECT 1 FROM Voucher WHERE csp_bank_no = @w_bank_no AND csp_chq_no = @w_chq_no);
CREATE TEMP TABLE IF NOT EXISTS unpaying (csp_id int);
DELETE FROM temp.unpaying;
INSERT INTO temp.unpaying SELECT csp_id FROM Voucher WHERE csp_bank_no = @w_bank_no AND csp_chq_no = @w_chq_no;
UPDATE Bank SET bk_cash_balance = bk_cash_balance + (SELECT sum(v.csp_paid_amount) FROM temp.unpaying u JOIN Voucher v ON v.csp_id = u.csp_id WHERE v.csp_bank_no = Bank.bk_bank),
  bk_accrual_balance = bk_accrual_balance + (SELECT sum(v.csp_paid_amount) FROM temp.unpaying u JOIN Voucher v ON v.csp_id = u.csp_id WHERE v.csp_bank_no = Bank.bk_bank)
WHERE bk_bank IN (SELECT v.csp_bank_no FROM temp.unpaying u JOIN Voucher v ON v.csp_id = u.csp_id);
INSERT INTO Trust_History (mt_act_date, mt_act_user, mt_amount, mt_bnk_no, mt_date, mt_fund_no, mt_gst, mt_matter, mt_name, mt_nar,
  mt_person_no, mt_pno, mt_ref_no, mt_sys, mt_tr_type, mt_voucher, mt_ybd)
SELECT @now, @w_login_user, -a.payd_amount, v.csp_bank_no, date('now', 'localtime') || ' 00:00:00.000', a.payd_fund_no, -a.payd_gst_paid,
  a.payd_matter, v.csp_payee, 'Cancelled: ' || ifnull(@w_reason, ''), v.csp_client, a.payd_pno, v.csp_chq_no, 'CP', 'PC', v.csp_voucher, a.payd_ybd
FROM temp.unpaying u JOIN Voucher v ON v.csp_id = u.csp_id JOIN Bank b ON b.bk_bank = v.csp_bank_no
JOIN Voucher_Allocations a ON a.payd_bank_no = v.csp_bank_no AND a.payd_voucher = v.csp_voucher
WHERE b.bk_type = 1 AND ifnull(a.payd_matter, 0) <> 0;
UPDATE Voucher SET csp_chq_no = 0, csp_paid_date = NULL, csp_paid_amount = NULL, csp_db_run = NULL, csp_act_date = @now, csp_act_usr = @w_login_user
WHERE csp_id IN (SELECT csp_id FROM temp.unpaying);
