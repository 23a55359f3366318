-- Stand-in for the database procedure: the programs of user type p_prg_user ('%' or '' for all), by code, at most
-- p_max_records of them.
-- @p_prg_user varchar
-- @p_max_records int
SELECT * FROM Programs WHERE ifnull(@p_prg_user, '') IN ('', '%') OR prg_user = @p_prg_user
ORDER BY prg_code LIMIT @p_max_records;
