-- Stand-in for the database procedure: a bank's receipts received today, at most p_max_records.
-- @p_csr_bank_no varchar
-- @p_max_records int
SELECT * FROM Receipt WHERE csr_bank_no = @p_csr_bank_no AND date(csr_date) = date('now', 'localtime') ORDER BY csr_rec_no LIMIT @p_max_records;
