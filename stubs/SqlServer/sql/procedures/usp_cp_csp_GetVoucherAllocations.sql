-- Stand-in for the database procedure: the allocations of a bank's voucher.
-- @p_csp_bank_no varchar
-- @p_csp_voucher int
SELECT * FROM Voucher_Allocations WHERE payd_bank_no = @p_csp_bank_no AND payd_voucher = @p_csp_voucher ORDER BY payd_ID;
