-- Stand-in for the database procedure: the vouchers whose reference (the creditor's invoice number) starts with
-- p_csp_ref_no, at most p_max_records.
-- @p_csp_ref_no varchar
-- @p_max_records int
SELECT * FROM Voucher WHERE csp_ref_no LIKE @p_csp_ref_no || '%' ORDER BY csp_ref_no, csp_voucher LIMIT @p_max_records;
