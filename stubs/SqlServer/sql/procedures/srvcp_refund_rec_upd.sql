-- Stand-in for the database procedure: refunds money to a matter's client: a voucher (next number of sequence VN) on
-- the bank for the interest, disbursements, fees and GST, allocated to the matter against bill w_bill_no (whose
-- balance goes back up by the refund), paid at once by cheque w_chq_no when one is given (balances and trust ledger
-- move as for any payment). Returns the refund's print data.
-- @w_login_user varchar
-- @w_matter int
-- @w_bank_no varchar
-- @w_bill_no varchar
-- @w_manual varchar
-- @w_date datetime
-- @w_client varchar
-- @w_payee varchar
-- @w_details varchar
-- @w_i decimal
-- @w_d decimal
-- @w_f decimal
-- @w_g decimal
-- @w_chq_no int
-- @w_due_date datetime
-- @w_analysis varchar = ''
-- @w_particulars varchar = ''
-- @w_reference varchar = ''
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", @w_date AS "@pay_date",
  ifnull(@w_i, 0) + ifnull(@w_d, 0) + ifnull(@w_f, 0) + ifnull(@w_g, 0) AS "@total";
SELECT 'Bank ' || ifnull(@w_bank_no, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Bank WHERE bk_bank = @w_bank_no);
SELECT 'Matter ' || @w_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_matter);
SELECT 'The refund must be more than 0.' AS "@error" WHERE @total <= 0;
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('VN', 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'VN';
SELECT nn_last AS "@voucher" FROM sys_NextNumbers WHERE nn_application = 'VN';
INSERT INTO Voucher (csp_id, csp_act_date, csp_act_usr, csp_amount, csp_analysis, csp_bank_no, csp_chq_no, csp_client, csp_date, csp_details,
  csp_due_dat, csp_gst_paid, csp_manual, csp_particulars, csp_payee, csp_ref_no, csp_reference, csp_voucher)
VALUES (@voucher, @now, @w_login_user, @total, @w_analysis, @w_bank_no, 0, @w_client, @w_date, @w_details, @w_due_date, @w_g, @w_manual,
  @w_particulars, @w_payee, CAST(@voucher AS text), @w_reference, @voucher);
INSERT INTO Voucher_Allocations (payd_act_dat, payd_act_usr, payd_amount, payd_bank_no, payd_date, payd_details, payd_fund_no, payd_gst_paid,
  payd_matter, payd_ref_no, payd_tr_type, payd_voucher)
VALUES (@now, @w_login_user, @total, @w_bank_no, @w_date, @w_details, '', @w_g, @w_matter, @w_bill_no, 'R', @voucher);
UPDATE OpenItem SET moi_balance = moi_balance + @total, moi_total_credits = ifnull(moi_total_credits, 0) - @total
WHERE moi_matter = @w_matter AND moi_ref_no = @w_bill_no;
CREATE TEMP TABLE IF NOT EXISTS paying (csp_id int, chq_no int, amount decimal);
DELETE FROM temp.paying;
INSERT INTO temp.paying SELECT @voucher, @w_chq_no, @total WHERE ifnull(@w_chq_no, 0) <> 0;
UPDATE Bank SET bk_cash_balance = bk_cash_balance - @total, bk_accrual_balance = bk_accrual_balance - @total
WHERE bk_bank = @w_bank_no AND EXISTS (SELECT 1 FROM temp.paying);
INSERT INTO Trust_History (mt_act_date, mt_act_user, mt_amount, mt_bnk_no, mt_date, mt_fund_no, mt_matter, mt_name, mt_nar, mt_person_no,
  mt_ref_no, mt_sys, mt_tr_type, mt_voucher)
SELECT @now, @w_login_user, @total, @w_bank_no, @w_date, '', @w_matter, @w_payee, @w_details, @w_client, @w_chq_no, 'CP', 'P', @voucher
FROM Bank WHERE bk_bank = @w_bank_no AND bk_type = 1 AND EXISTS (SELECT 1 FROM temp.paying);
UPDATE Voucher SET csp_chq_no = @w_chq_no, csp_paid_date = @pay_date, csp_paid_amount = @total WHERE csp_id IN (SELECT csp_id FROM temp.paying);
SELECT v.csp_voucher AS voucher, v.csp_bank_no AS bank_no, b.bk_name AS bank_name, v.csp_chq_no AS cheque_no, v.csp_date AS date,
  v.csp_client AS client, v.csp_payee AS payee, v.csp_details AS details, @w_matter AS matter, @w_bill_no AS bill,
  @w_f AS fees, @w_d AS disbursements, @w_g AS gst, @w_i AS interest, v.csp_amount AS amount
FROM Voucher v JOIN Bank b ON b.bk_bank = v.csp_bank_no WHERE v.csp_id = @voucher;
