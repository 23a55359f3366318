-- Stand-in for the database procedure: the Parameters rows of type p_par_type whose request type (Par_Num2) is
-- p_request_type, by code.
-- @p_par_type varchar
-- @p_request_type int
SELECT * FROM Parameters WHERE Par_Type = @p_par_type AND Par_Num2 = @p_request_type ORDER BY Par_Code;
