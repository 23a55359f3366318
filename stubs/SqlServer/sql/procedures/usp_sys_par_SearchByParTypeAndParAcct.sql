-- Stand-in for the database procedure: the Parameters rows of type p_par_type whose account (Par_Acct1) is
-- p_par_acct1, by code.
-- @p_par_type varchar
-- @p_par_acct1 varchar
SELECT * FROM Parameters WHERE Par_Type = @p_par_type AND Par_Acct1 = @p_par_acct1 ORDER BY Par_Code;
