-- Stand-in for the database procedure: the closed matters (a close date, or status 'C') that the vouchers paid by a
-- bank's cheque were allocated to.
-- @p_chq_bank_no varchar
-- @p_chq_chq_no int
SELECT DISTINCT m.cma_matter FROM Voucher v
JOIN Voucher_Allocations a ON a.payd_bank_no = v.csp_bank_no AND a.payd_voucher = v.csp_voucher
JOIN Matter m ON m.cma_matter = a.payd_matter
WHERE v.csp_bank_no = @p_chq_bank_no AND v.csp_chq_no = @p_chq_chq_no AND (m.cma_date_cl IS NOT NULL OR m.cma_status = 'C')
ORDER BY m.cma_matter;
