-- Stand-in for the database procedure: the cheque payment run of a bank over a list of vouchers (their ids, comma
-- separated): each unpaid voucher of the list that is not held and falls due by w_due_date is paid by its own cheque,
-- numbered from w_first_chq_no on in voucher order, and the bank's cheque sequence moves past the last one. Balances
-- and trust ledgers move as for a single payment (srvcp_cppayt). Returns the cheques' print data.
-- @w_action varchar
-- @w_bank_no varchar
-- @w_voucher_list varchar
-- @w_nof varchar
-- @w_not varchar
-- @w_due_date datetime
-- @w_first_chq_no int
-- @w_login_user varchar
-- @w_mode varchar
-- @w_office varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", date('now', 'localtime') || ' 00:00:00.000' AS "@pay_date";
SELECT 'Bank ' || ifnull(@w_bank_no, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Bank WHERE bk_bank = @w_bank_no);
CREATE TEMP TABLE IF NOT EXISTS paying (csp_id int, chq_no int, amount decimal);
DELETE FROM temp.paying;
INSERT INTO temp.paying
SELECT csp_id, @w_first_chq_no - 1 + row_number() OVER (ORDER BY csp_voucher), csp_amount FROM Voucher
WHERE csp_bank_no = @w_bank_no AND ',' || replace(@w_voucher_list, ' ', '') || ',' LIKE '%,' || csp_id || ',%'
  AND csp_chq_no = 0 AND csp_hold <> 'Y' AND csp_due_dat <= @w_due_date;
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('CQ' || @w_bank_no, 0);
UPDATE sys_NextNumbers SET nn_last = max(nn_last, ifnull((SELECT max(chq_no) FROM temp.paying), 0)) WHERE nn_application = 'CQ' || @w_bank_no;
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
