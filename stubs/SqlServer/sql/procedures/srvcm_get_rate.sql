-- Stand-in for the database procedure: the interest type and rate of method of payment p_mop: the interest type is
-- the Par_Acct1 of parameter MP/p_mop, its rate the Par_Num1 of parameter IR/that type (0 when there is none);
-- error 50000 for an unknown method.
-- @p_mop varchar
-- @p_int_type varchar OUTPUT
-- @p_int_rate decimal OUTPUT
SELECT 'Unknown method of payment ' || @p_mop AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Parameters WHERE Par_Type = 'MP' AND Par_Code = @p_mop);
SELECT Par_Acct1 AS "@p_int_type", 0 AS "@p_int_rate" FROM Parameters WHERE Par_Type = 'MP' AND Par_Code = @p_mop;
SELECT Par_Num1 AS "@p_int_rate" FROM Parameters WHERE Par_Type = 'IR' AND Par_Code = @p_int_type;
