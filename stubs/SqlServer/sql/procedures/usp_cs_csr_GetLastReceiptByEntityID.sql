-- Stand-in for the database procedure: the last receipt from an entity by a payment media (the latest transaction).
-- @p_csr_client varchar
-- @p_csr_media varchar
SELECT * FROM Receipt WHERE csr_client = @p_csr_client AND csr_media = @p_csr_media ORDER BY csr_date DESC, csr_rec_no DESC LIMIT 1;
