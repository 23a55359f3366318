-- Stand-in for the database procedure: a bank's receipts from a printed receipt number on, at most p_max_records.
-- @p_csr_bank_no varchar
-- @p_csr_prec_no int
-- @p_max_records int
SELECT * FROM Receipt WHERE csr_bank_no = @p_csr_bank_no AND csr_prec_no >= @p_csr_prec_no ORDER BY csr_prec_no, csr_rec_no LIMIT @p_max_records;
