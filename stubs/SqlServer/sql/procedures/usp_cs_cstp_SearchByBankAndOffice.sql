-- Stand-in for the database procedure: a bank's receipts taken at an office (every office when empty), without the
-- reversed ones when p_exclude_reversed_receipts.
-- @p_bank varchar
-- @p_office varchar
-- @p_exclude_reversed_receipts bit
SELECT * FROM Receipt WHERE csr_bank_no = @p_bank AND (ifnull(@p_office, '') = '' OR csr_office = @p_office)
  AND (NOT @p_exclude_reversed_receipts OR csr_reversed <> 'Y')
ORDER BY csr_rec_no;
