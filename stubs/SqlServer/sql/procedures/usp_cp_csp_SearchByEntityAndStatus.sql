-- Stand-in for the database procedure: a creditor's vouchers of a bank due on or before p_csp_date, at most
-- p_max_records; w_status 'U' takes the unpaid ones, 'P' the paid, 'H' the held, anything else all.
-- @p_csp_client varchar
-- @p_csp_bank_no varchar
-- @p_csp_date datetime
-- @w_status varchar
-- @p_max_records int
SELECT * FROM Voucher
WHERE csp_client = @p_csp_client AND csp_bank_no = @p_csp_bank_no AND csp_due_dat <= @p_csp_date
  AND (@w_status NOT IN ('U', 'P', 'H') OR (@w_status = 'U' AND csp_chq_no = 0) OR (@w_status = 'P' AND csp_chq_no <> 0)
       OR (@w_status = 'H' AND csp_hold = 'Y'))
ORDER BY csp_due_dat, csp_voucher LIMIT @p_max_records;
