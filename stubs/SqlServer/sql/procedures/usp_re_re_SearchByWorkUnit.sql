-- Stand-in for the database procedure: Resources rows of work unit (office) p_re_office, by resource number, at most
-- p_max_records of them.
-- @p_re_office varchar
-- @p_max_records int
SELECT * FROM Resources WHERE re_office = @p_re_office ORDER BY re_res_no LIMIT @p_max_records;
