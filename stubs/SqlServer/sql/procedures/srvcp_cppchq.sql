-- Stand-in for the database procedure: the print data of a bank's cheque (w_ref_no, its number): the vouchers it paid
-- with their payee and amount, and with each allocation when w_level is 'A'.
-- @w_bank_no varchar
-- @w_ref_no varchar
-- @w_level varchar
-- @w_login_user varchar
-- @w_action varchar
SELECT v.csp_bank_no AS bank_no, b.bk_name AS bank_name, v.csp_chq_no AS cheque_no, v.csp_paid_date AS cheque_date,
  v.csp_voucher AS voucher, coalesce(nullif(v.csp_payee, ''), c.cm_name, v.csp_client) AS payee, v.csp_paid_amount AS amount,
  v.csp_details AS details, a.payd_matter AS matter, a.payd_details AS allocation_details, a.payd_amount AS allocation_amount
FROM Voucher v LEFT JOIN Bank b ON b.bk_bank = v.csp_bank_no LEFT JOIN Client c ON c.cm_client_no = v.csp_client
LEFT JOIN Voucher_Allocations a ON @w_level = 'A' AND a.payd_bank_no = v.csp_bank_no AND a.payd_voucher = v.csp_voucher
WHERE v.csp_bank_no = @w_bank_no AND v.csp_chq_no <> 0 AND v.csp_chq_no = CAST(@w_ref_no AS int)
ORDER BY v.csp_voucher, a.payd_ID;
