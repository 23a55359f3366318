-- Stand-in for the database procedure: changes the cheque number and date of a paid voucher (w_recid), and the
-- reference of the trust withdrawals it made.
-- @w_login_user varchar
-- @w_new_no int
-- @w_new_date datetime
-- @w_recid int
SELECT 'Voucher ' || @w_recid || ' has not been paid.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Voucher WHERE csp_id = @w_recid AND csp_chq_no <> 0);
UPDATE Trust_History SET mt_ref_no = @w_new_no
WHERE mt_sys = 'CP' AND EXISTS (SELECT 1 FROM Voucher WHERE csp_id = @w_recid AND csp_voucher = mt_voucher AND csp_bank_no = mt_bnk_no);
UPDATE Voucher SET csp_chq_no = @w_new_no, csp_paid_date = @w_new_date, csp_act_usr = @w_login_user,
  csp_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE csp_id = @w_recid;
