-- Stand-in for the database procedure: the receipt of an id.
-- @p_csr_id int
SELECT * FROM Receipt WHERE csr_id = @p_csr_id;
