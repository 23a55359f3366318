-- Stand-in for the database procedure: the continuation advice of a cheque or direct deposit run (w_db_run_no, its
-- number): every allocation of the vouchers it paid.
-- @w_bank_no varchar
-- @w_db_run_no varchar
-- @w_login_user varchar
-- @w_Action varchar
SELECT v.csp_chq_no AS cheque_no, v.csp_voucher AS voucher, v.csp_ref_no AS reference, a.payd_matter AS matter,
  a.payd_gl_acct AS gl_account, a.payd_details AS details, a.payd_amount AS amount, a.payd_gst_paid AS gst
FROM Voucher v JOIN Voucher_Allocations a ON a.payd_bank_no = v.csp_bank_no AND a.payd_voucher = v.csp_voucher
WHERE v.csp_bank_no = @w_bank_no AND v.csp_chq_no <> 0 AND v.csp_chq_no = CAST(@w_db_run_no AS int)
ORDER BY v.csp_voucher, a.payd_ID;
