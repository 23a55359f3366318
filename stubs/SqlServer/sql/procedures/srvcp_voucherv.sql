-- Stand-in for the database procedure: checks a voucher header before it is saved: the bank and the creditor must
-- exist, the amount must not be negative and a manual cheque number must not be used by another voucher of the bank
-- (error 50000 otherwise). Warns (w_warning) when another voucher of the creditor has the same reference, and returns
-- the creditor's default GL account (w_def_gl_acct).
-- @w_bank_no varchar
-- @w_voucher int
-- @w_supplier varchar
-- @w_reference varchar
-- @w_manual varchar
-- @w_amount decimal
-- @w_chq_no int
-- @w_chq_date datetime
-- @w_warning varchar OUTPUT
-- @w_def_gl_acct varchar OUTPUT
-- @w_nz_reference varchar = ''
-- @w_nz_analysis varchar = ''
-- @w_nz_particulars varchar = ''
SELECT 'Bank ' || ifnull(@w_bank_no, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Bank WHERE bk_bank = @w_bank_no);
SELECT 'Creditor ' || ifnull(@w_supplier, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @w_supplier);
SELECT 'The voucher amount cannot be negative.' AS "@error" WHERE @w_amount < 0;
SELECT 'Cheque ' || @w_chq_no || ' has already been used for voucher ' || csp_voucher || '.' AS "@error" FROM Voucher
WHERE ifnull(@w_chq_no, 0) <> 0 AND csp_bank_no = @w_bank_no AND csp_chq_no = @w_chq_no AND csp_voucher <> ifnull(@w_voucher, 0);
SELECT '' AS "@w_warning", cm_def_gl_acct AS "@w_def_gl_acct" FROM Client WHERE cm_client_no = @w_supplier;
SELECT 'Voucher ' || csp_voucher || ' of this creditor has the same reference ' || csp_ref_no || '.' AS "@w_warning" FROM Voucher
WHERE csp_client = @w_supplier AND csp_ref_no = @w_reference AND ifnull(@w_reference, '') <> '' AND csp_voucher <> ifnull(@w_voucher, 0);
