-- Stand-in for the database procedure: the receipts a bank deposit listing banked, at most p_max_records.
-- @p_csr_bdl_id int
-- @p_max_records int
SELECT * FROM Receipt WHERE csr_bdl_id = @p_csr_bdl_id ORDER BY csr_rec_no LIMIT @p_max_records;
