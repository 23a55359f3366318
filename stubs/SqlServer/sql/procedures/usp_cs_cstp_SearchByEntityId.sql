-- Stand-in for the database procedure: an entity's receipts received on or after p_csr_date, newest first, at most
-- p_max_records.
-- @p_csr_client varchar
-- @p_csr_date datetime
-- @p_max_records int
SELECT * FROM Receipt WHERE csr_client = @p_csr_client AND csr_date >= @p_csr_date ORDER BY csr_date DESC, csr_rec_no DESC LIMIT @p_max_records;
