-- Stand-in for the database procedure: Resources rows whose numbers are in the comma-separated list p_re_res_nos,
-- by resource number, at most p_max_records of them.
-- @p_re_res_nos varchar
-- @p_max_records int
SELECT * FROM Resources WHERE instr(',' || replace(@p_re_res_nos, ' ', '') || ',', ',' || re_res_no || ',') > 0
ORDER BY re_res_no LIMIT @p_max_records;
