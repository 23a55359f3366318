-- Stand-in for the database procedure: the direct deposit (EFT) run of a bank over a list of vouchers (their ids,
-- comma separated): the run takes the bank's next run number (sequence 'DD' and the bank, returned in w_db_run) and
-- pays each unpaid voucher of the list that is not held and falls due by w_due_date, on w_proc_date, with the run
-- number as its cheque number. Balances and trust ledgers move as for a cheque. Returns the file's lines (one deposit
-- to each payee's bank account) and its total.
-- @w_action varchar
-- @w_bank_no varchar
-- @w_voucher_list varchar
-- @w_nof varchar
-- @w_not varchar
-- @w_due_date datetime
-- @w_proc_date datetime
-- @w_login_user varchar
-- @w_db_run int OUTPUT
-- @w_mode varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", @w_proc_date AS "@pay_date";
SELECT 'Bank ' || ifnull(@w_bank_no, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Bank WHERE bk_bank = @w_bank_no);
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('DD' || @w_bank_no, 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'DD' || @w_bank_no;
SELECT nn_last AS "@w_db_run" FROM sys_NextNumbers WHERE nn_application = 'DD' || @w_bank_no;
CREATE TEMP TABLE IF NOT EXISTS paying (csp_id int, chq_no int, amount decimal);
DELETE FROM temp.paying;
INSERT INTO temp.paying
SELECT csp_id, @w_db_run, csp_amount FROM Voucher
WHERE csp_bank_no = @w_bank_no AND ',' || replace(@w_voucher_list, ' ', '') || ',' LIKE '%,' || csp_id || ',%'
  AND csp_chq_no = 0 AND csp_hold <> 'Y' AND csp_due_dat <= @w_due_date;
UPDATE Voucher SET csp_db_run = @w_db_run WHERE csp_id IN (SELECT csp_id FROM temp.paying);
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
SELECT v.csp_voucher AS voucher, v.csp_client AS client, c.cm_db_name AS account_name, c.cm_db_bank AS account_bank,
  c.cm_db_br AS account_branch, c.cm_db_acct AS account_no, v.csp_paid_amount AS amount,
  coalesce(nullif(v.csp_reference, ''), v.csp_ref_no) AS reference, v.csp_particulars AS particulars, v.csp_analysis AS analysis
FROM temp.paying p JOIN Voucher v ON v.csp_id = p.csp_id LEFT JOIN Client c ON c.cm_client_no = v.csp_client ORDER BY v.csp_voucher;
SELECT @w_db_run AS run_no, @w_bank_no AS bank_no, @w_proc_date AS proc_date, count(*) AS deposits, ifnull(sum(amount), 0) AS total
FROM temp.paying;
