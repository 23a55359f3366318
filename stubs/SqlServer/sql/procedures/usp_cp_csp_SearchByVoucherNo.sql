-- Stand-in for the database procedure: a bank's vouchers from a voucher number on, at most p_max_records.
-- @p_csp_bank_no varchar
-- @p_csp_voucher int
-- @p_max_records int
SELECT * FROM Voucher WHERE csp_bank_no = @p_csp_bank_no AND csp_voucher >= @p_csp_voucher ORDER BY csp_voucher LIMIT @p_max_records;
