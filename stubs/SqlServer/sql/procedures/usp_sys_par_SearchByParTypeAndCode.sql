-- Stand-in for the database procedure: parameters rows of one type and code: p_exact 'Y' the code itself, 'N' codes beginning with it.
-- @p_par_type varchar
-- @p_par_code varchar
-- @p_exact varchar = 'Y'
SELECT * FROM Parameters
WHERE Par_Type = @p_par_type
  AND (CASE WHEN @p_exact = 'Y' THEN Par_Code = @p_par_code ELSE Par_Code LIKE @p_par_code || '%' END)
ORDER BY Par_Code;
