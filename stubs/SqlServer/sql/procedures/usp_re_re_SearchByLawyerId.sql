-- Stand-in for the database procedure: Resources rows whose lawyer id (re_ppl) begins with p_re_ppl, by resource
-- number, at most p_max_records of them.
-- @p_re_ppl varchar
-- @p_max_records int
SELECT * FROM Resources WHERE re_ppl LIKE @p_re_ppl || '%' ORDER BY re_res_no LIMIT @p_max_records;
