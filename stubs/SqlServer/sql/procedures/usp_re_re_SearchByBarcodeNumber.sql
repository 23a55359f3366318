-- Stand-in for the database procedure: Resources rows of barcode number p_re_bc, at most p_max_records of them.
-- @p_re_bc int
-- @p_max_records int
SELECT * FROM Resources WHERE re_bc = @p_re_bc ORDER BY re_res_no LIMIT @p_max_records;
