-- Stand-in for the database procedure: a bank's vouchers paid by a cheque (p_exact_match 'Y') or by that cheque and
-- the later ones, at most p_max_records.
-- @p_csp_bank_no varchar
-- @p_csp_chq_no int
-- @p_exact_match varchar
-- @p_max_records int
SELECT * FROM Voucher
WHERE csp_bank_no = @p_csp_bank_no AND csp_chq_no <> 0
  AND (csp_chq_no = @p_csp_chq_no OR (@p_exact_match <> 'Y' AND csp_chq_no > @p_csp_chq_no))
ORDER BY csp_chq_no, csp_voucher LIMIT @p_max_records;
