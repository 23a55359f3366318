-- Stand-in for the database procedure: a creditor's unpaid vouchers, by due date.
-- @p_csp_client varchar
SELECT * FROM Voucher WHERE csp_client = @p_csp_client AND csp_chq_no = 0 ORDER BY csp_due_dat, csp_voucher;
