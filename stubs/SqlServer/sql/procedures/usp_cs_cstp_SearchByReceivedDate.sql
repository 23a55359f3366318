-- Stand-in for the database procedure: the receipts received between two dates (both days included), at most
-- p_max_records.
-- @p_received_date_from datetime
-- @p_received_date_to datetime
-- @p_max_records int
SELECT * FROM Receipt WHERE date(csr_date) BETWEEN date(@p_received_date_from) AND date(@p_received_date_to)
ORDER BY csr_date, csr_rec_no LIMIT @p_max_records;
