-- Stand-in for the database procedure: the summary of repaying w_ppl by repayments of w_pmt at the frequency w_incr
-- (W, F, M, Q, H, Y as srvsys_amort) from w_sdate on, at the rate of interest type w_int_type (Par_Num1 % a year of
-- parameter IR/w_int_type; error 50000 for an unknown type): the rate (w_intr), the number of repayments (w_trm),
-- the date of the last one (w_edate) and the interest paid in all (w_interest). w_option 'S' is the only option.
-- @w_option varchar
-- @w_ppl decimal
-- @w_int_type varchar
-- @w_incr varchar
-- @w_pmt decimal
-- @w_sdate datetime
-- @w_intr money OUTPUT
-- @w_trm int OUTPUT
-- @w_edate datetime OUTPUT
-- @w_interest money OUTPUT
SELECT 'Unknown interest type ' || @w_int_type AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Parameters WHERE Par_Type = 'IR' AND Par_Code = @w_int_type);
SELECT Par_Num1 AS "@w_intr" FROM Parameters WHERE Par_Type = 'IR' AND Par_Code = @w_int_type;
SELECT CASE upper(@w_incr) WHEN 'W' THEN 52 WHEN 'F' THEN 26 WHEN 'Q' THEN 4 WHEN 'H' THEN 2 WHEN 'Y' THEN 1 ELSE 12 END AS "@ppy";
SELECT @w_intr / 100.0 / @ppy AS "@rate";
SELECT 'The repayment does not cover the interest.' AS "@error" WHERE @w_pmt <= @w_ppl * @rate;
WITH RECURSIVE s(n, bal, intr) AS (
  SELECT 0, @w_ppl * 1.0, 0.0
  UNION ALL
  SELECT n + 1, max(bal + bal * @rate - @w_pmt, 0), intr + bal * @rate FROM s WHERE bal > 0.005 AND n < 10000
)
SELECT n AS "@w_trm", round(intr, 2) AS "@w_interest",
  CASE WHEN @ppy IN (52, 26) THEN datetime(@w_sdate, '+' || (n * 364 / @ppy) || ' days')
       ELSE datetime(@w_sdate, '+' || (n * 12 / @ppy) || ' months') END AS "@w_edate"
FROM s ORDER BY n DESC LIMIT 1;
