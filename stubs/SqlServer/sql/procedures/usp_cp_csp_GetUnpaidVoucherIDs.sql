-- Stand-in for the database procedure: the ids of a bank's unpaid vouchers, not held, due by dueDate, for creditors
-- from clientNoFrom to clientNoTo, paid by direct deposit ('D' or 'E', paymentMethod 'DirectDeposit') or by cheque.
-- @bankNo varchar
-- @dueDate datetime
-- @paymentMethod varchar
-- @clientNoFrom varchar = ''
-- @clientNoTo varchar = NULL
SELECT csp_id FROM Voucher
WHERE csp_bank_no = @bankNo AND csp_chq_no = 0 AND csp_hold <> 'Y' AND csp_due_dat <= @dueDate
  AND csp_client >= ifnull(@clientNoFrom, '') AND (@clientNoTo IS NULL OR csp_client <= @clientNoTo)
  AND (ifnull(csp_manual, '') IN ('D', 'E')) = (@paymentMethod = 'DirectDeposit')
ORDER BY csp_voucher;
