-- Stand-in for the database procedure: resources rows whose resource number begins with p_re_res_no, by number, at most p_max_records of them.
-- @p_re_res_no varchar
-- @p_max_records int
SELECT * FROM Resources WHERE re_res_no LIKE @p_re_res_no || '%' ORDER BY re_res_no LIMIT @p_max_records;
