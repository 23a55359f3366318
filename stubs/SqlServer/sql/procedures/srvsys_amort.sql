-- Stand-in for the database procedure: the repayment schedule of a loan of w_ppl at w_intr % a year, repaid at the
-- frequency w_incr (W weekly, F fortnightly, M monthly, Q quarterly, H half-yearly, Y yearly) from w_sdate on:
-- w_option 'I' over w_yrs years by equal repayments (the annuity), 'S' by repayments of w_pmt until it is paid.
-- One row per repayment: number, date, repayment, interest, principal and the balance left (the last repayment
-- only what is owed); error 50000 when a repayment of w_pmt does not cover the interest.
-- @w_option varchar
-- @w_ppl decimal
-- @w_intr decimal
-- @w_yrs int
-- @w_incr varchar
-- @w_pmt decimal
-- @w_sdate datetime
SELECT CASE upper(@w_incr) WHEN 'W' THEN 52 WHEN 'F' THEN 26 WHEN 'Q' THEN 4 WHEN 'H' THEN 2 WHEN 'Y' THEN 1 ELSE 12 END AS "@ppy";
SELECT @w_intr / 100.0 / @ppy AS "@rate", @w_yrs * @ppy AS "@count";
WITH RECURSIVE f(n, v) AS (SELECT 0, 1.0 UNION ALL SELECT n + 1, v * (1 + @rate) FROM f WHERE n < @count)
SELECT CASE WHEN @rate = 0 THEN @w_ppl * 1.0 / @count ELSE @w_ppl * @rate / (1 - 1 / v) END AS "@pmt"
FROM f WHERE n = @count AND upper(@w_option) = 'I' AND @count > 0;
SELECT @w_pmt AS "@pmt" WHERE upper(@w_option) <> 'I';
SELECT 'The repayment does not cover the interest.' AS "@error" WHERE ifnull(@pmt, 0) <= @w_ppl * @rate;
WITH RECURSIVE s(n, bal, intr, pay) AS (
  SELECT 0, @w_ppl * 1.0, 0.0, 0.0
  UNION ALL
  SELECT n + 1, max(bal + bal * @rate - @pmt, 0), bal * @rate, min(@pmt, bal + bal * @rate)
  FROM s WHERE bal > 0.005 AND n < 10000
)
SELECT n AS repayment_no,
  CASE WHEN @ppy IN (52, 26) THEN datetime(@w_sdate, '+' || (n * 364 / @ppy) || ' days')
       ELSE datetime(@w_sdate, '+' || (n * 12 / @ppy) || ' months') END AS repayment_date,
  round(pay, 2) AS repayment, round(intr, 2) AS interest, round(pay - intr, 2) AS principal, round(bal, 2) AS balance
FROM s WHERE n > 0 ORDER BY n;
