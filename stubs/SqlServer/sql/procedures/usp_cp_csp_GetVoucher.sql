-- Stand-in for the database procedure: the voucher of an id.
-- @p_csp_id int
SELECT * FROM Voucher WHERE csp_id = @p_csp_id;
