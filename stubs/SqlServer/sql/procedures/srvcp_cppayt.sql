-- Stand-in for the database procedure: pays one voucher (w_recid) if its action date is still the one read, it is
-- unpaid and not held: by cheque w_chq_no, or by the bank's next cheque number (sequence 'CQ' and the bank) when 0;
-- w_pay_amount 0 pays the voucher's amount. The bank's balances go down by the amount and, for a trust bank, each
-- allocation to a matter is withdrawn from the matter's trust ledger. Returns the cheque's print data.
-- @w_login_user varchar
-- @w_recid int
-- @w_chq_no int
-- @w_pay_amount decimal
-- @w_details varchar
-- @w_csp_act_dat datetime
-- @w_method varchar
-- @w_office varchar
-- @w_due_date datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", date('now', 'localtime') || ' 00:00:00.000' AS "@pay_date";
SELECT 'The voucher was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Voucher WHERE csp_id = @w_recid AND csp_act_date = @w_csp_act_dat);
SELECT 'Voucher ' || csp_voucher || ' has already been paid.' AS "@error" FROM Voucher WHERE csp_id = @w_recid AND csp_chq_no <> 0;
SELECT 'Voucher ' || csp_voucher || ' is on hold.' AS "@error" FROM Voucher WHERE csp_id = @w_recid AND csp_hold = 'Y';
SELECT 'The payment is more than the voucher amount.' AS "@error" FROM Voucher WHERE csp_id = @w_recid AND @w_pay_amount > csp_amount;
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) SELECT 'CQ' || csp_bank_no, 0 FROM Voucher WHERE csp_id = @w_recid;
UPDATE sys_NextNumbers SET nn_last = nn_last + 1
WHERE ifnull(@w_chq_no, 0) = 0 AND nn_application = (SELECT 'CQ' || csp_bank_no FROM Voucher WHERE csp_id = @w_recid);
CREATE TEMP TABLE IF NOT EXISTS paying (csp_id int, chq_no int, amount decimal);
DELETE FROM temp.paying;
INSERT INTO temp.paying
SELECT csp_id, CASE WHEN ifnull(@w_chq_no, 0) <> 0 THEN @w_chq_no ELSE (SELECT nn_last FROM sys_NextNumbers WHERE nn_application = 'CQ' || csp_bank_no) END,
  CASE WHEN ifnull(@w_pay_amount, 0) > 0 THEN @w_pay_amount ELSE csp_amount END
FROM Voucher WHERE csp_id = @w_recid;
UPDATE Voucher SET csp_details = coalesce(nullif(@w_details, ''), csp_details), csp_manual = coalesce(nullif(@w_method, ''), csp_manual)
WHERE csp_id = @w_recid;
UPDATE Bank SET bk_cash_balance = bk_cash_balance - (SELECT sum(p.amount) FROM temp.paying p JOIN Voucher v ON v.csp_id = p.csp_id WHERE v.csp_bank_no = Bank.bk_bank),
  bk_accrual_balance = bk_accrual_balance - (SELECT sum(p.amount) FROM temp.paying p JOIN Voucher v ON v.csp_id = p.csp_id WHERE v.csp_bank_no = Bank.bk_bank)
WHERE bk_bank IN (SELECT v.csp_bank_no FROM temp.paying p JOIN Voucher v ON v.csp_id = p.csp_id);
INSERT INTO Trust_History (mt_act_date, mt_act_user, mt_amount, mt_bnk_no, mt_date, mt_fund_no, mt_gst, mt_matter, mt_name, mt_nar,
  mt_person_no, mt_pno, mt_ref_no, mt_sys, mt_tr_type, mt_voucher, mt_ybd)
SELECT @now, @w_login_user, a.payd_amount, v.csp_bank_no, @pay_date, a.payd_fund_no, a.payd_gst_paid, a.payd_matter, v.csp_payee,
  a.payd_details, v.csp_client, a.payd_pno, p.chq_no, 'CP', 'P', v.csp_voucher, a.payd_ybd
FROM temp.paying p JOIN Voucher v ON v.csp_id = p.csp_id JOIN Bank b ON b.bk_bank = v.csp_bank_no
JOIN Voucher_Allocations a ON a.payd_bank_no = v.csp_bank_no AND a.payd_voucher = v.csp_voucher
WHERE b.bk_type = 1 AND ifnull(a.payd_matter, 0) <> 0;
UPDATE Voucher SET csp_chq_no = (SELECT chq_no FROM temp.paying p WHERE p.csp_id = Voucher.csp_id), csp_paid_date = @pay_date,
  csp_paid_amount = (SELECT amount FROM temp.paying p WHERE p.csp_id = Voucher.csp_id), csp_act_date = @now, csp_act_usr = @w_login_user
WHERE csp_id IN (SELECT csp_id FROM temp.paying);
SELECT v.csp_bank_no AS bank_no, b.bk_name AS bank_name, v.csp_chq_no AS cheque_no, v.csp_paid_date AS cheque_date,
  v.csp_voucher AS voucher, v.csp_client AS client, coalesce(nullif(v.csp_payee, ''), c.cm_name, v.csp_client) AS payee,
  v.csp_paid_amount AS amount, v.csp_details AS details, v.csp_ref_no AS reference
FROM temp.paying p JOIN Voucher v ON v.csp_id = p.csp_id LEFT JOIN Bank b ON b.bk_bank = v.csp_bank_no
LEFT JOIN Client c ON c.cm_client_no = v.csp_client ORDER BY v.csp_chq_no, v.csp_voucher;
