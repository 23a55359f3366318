-- Stand-in for the database procedure: simple interest on p_amount from p_date_from to p_date_to at the rate of
-- interest rate code p_par_code (Par_Num1 % a year of parameter IR/p_par_code; error 50000 for an unknown code):
-- one row with the days, the rate and the interest (days / 365 of a year's interest, rounded to cents).
-- @p_par_code varchar
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_amount decimal
SELECT 'Unknown interest rate code ' || @p_par_code AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Parameters WHERE Par_Type = 'IR' AND Par_Code = @p_par_code);
SELECT @p_par_code AS rate_code, @p_amount AS amount,
  CAST(julianday(date(@p_date_to)) - julianday(date(@p_date_from)) AS integer) AS days, Par_Num1 AS rate,
  round(@p_amount * Par_Num1 / 100.0 * (julianday(date(@p_date_to)) - julianday(date(@p_date_from))) / 365.0, 2) AS interest
FROM Parameters WHERE Par_Type = 'IR' AND Par_Code = @p_par_code;
