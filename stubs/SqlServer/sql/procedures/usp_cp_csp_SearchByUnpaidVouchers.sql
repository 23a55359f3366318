-- Stand-in for the database procedure: a bank's unpaid vouchers by due date, at most p_max_records.
-- @p_csp_bank_no varchar
-- @p_max_records int
SELECT * FROM Voucher WHERE csp_bank_no = @p_csp_bank_no AND csp_chq_no = 0 ORDER BY csp_due_dat, csp_voucher LIMIT @p_max_records;
