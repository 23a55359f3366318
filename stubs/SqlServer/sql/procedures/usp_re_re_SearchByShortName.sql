-- Stand-in for the database procedure: Resources rows whose short name begins with p_re_sdescript, by short name,
-- at most p_max_records of them.
-- @p_re_sdescript varchar
-- @p_max_records int
SELECT * FROM Resources WHERE re_sdescript LIKE @p_re_sdescript || '%' ORDER BY re_sdescript, re_res_no LIMIT @p_max_records;
