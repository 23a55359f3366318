-- Stand-in for the database procedure: the creditor voucher a disbursement came from (Voucher), with its
-- payee's name: p_type 'C' the voucher paid by cheque number p_voucher, else voucher number p_voucher; of bank
-- p_bank_no (empty: any).
-- @p_type varchar
-- @p_bank_no varchar
-- @p_voucher int
SELECT v.*, c.cm_name AS wt_payee_name FROM Voucher v LEFT JOIN Client c ON c.cm_client_no = v.csp_client
WHERE CASE WHEN @p_type = 'C' THEN v.csp_chq_no = @p_voucher ELSE v.csp_id = @p_voucher END
  AND (ifnull(@p_bank_no, '') = '' OR v.csp_bank_no = @p_bank_no)
ORDER BY v.csp_id;
