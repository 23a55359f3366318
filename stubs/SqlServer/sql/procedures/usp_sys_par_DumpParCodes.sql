-- Stand-in for the database procedure: the Parameters rows of type p_par_type with codes from p_start_code to
-- p_end_code (both included), by code.
-- @p_par_type varchar
-- @p_start_code varchar
-- @p_end_code varchar
SELECT * FROM Parameters WHERE Par_Type = @p_par_type AND Par_Code BETWEEN @p_start_code AND @p_end_code ORDER BY Par_Code;
