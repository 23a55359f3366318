-- Stand-in for the database procedure: an account's movements, one row for each period 1 to w_no_periods of the year
-- w_ybd: the period's total, its budget (of the current, prior or next year's budgets as w_yr_ind 'C', 'P', 'N' says)
-- and the balance to the period's end.
-- @w_yr_ind varchar
-- @w_acct_no varchar
-- @w_ybd datetime
-- @w_no_periods int
WITH RECURSIVE p(pno) AS (SELECT 1 UNION ALL SELECT pno + 1 FROM p WHERE pno < @w_no_periods),
m AS (SELECT p.pno, ifnull((SELECT sum(glf_amount) FROM gl_history WHERE glf_acct_no = @w_acct_no AND date(glf_ybd) = date(@w_ybd)
  AND glf_pno = p.pno), 0) AS movement FROM p)
SELECT @w_acct_no AS acct_no, m.pno AS period_no, CAST(m.movement AS decimal(15,2)) AS movement,
  CAST((SELECT CASE m.pno WHEN 1 THEN b1 WHEN 2 THEN b2 WHEN 3 THEN b3 WHEN 4 THEN b4 WHEN 5 THEN b5 WHEN 6 THEN b6 WHEN 7 THEN b7
    WHEN 8 THEN b8 WHEN 9 THEN b9 WHEN 10 THEN b10 WHEN 11 THEN b11 WHEN 12 THEN b12 WHEN 13 THEN b13 END FROM (
    SELECT CASE @w_yr_ind WHEN 'P' THEN glc_pyb_1 WHEN 'N' THEN glc_nyb_1 ELSE glc_cyb_1 END AS b1,
      CASE @w_yr_ind WHEN 'P' THEN glc_pyb_2 WHEN 'N' THEN glc_nyb_2 ELSE glc_cyb_2 END AS b2,
      CASE @w_yr_ind WHEN 'P' THEN glc_pyb_3 WHEN 'N' THEN glc_nyb_3 ELSE glc_cyb_3 END AS b3,
      CASE @w_yr_ind WHEN 'P' THEN glc_pyb_4 WHEN 'N' THEN glc_nyb_4 ELSE glc_cyb_4 END AS b4,
      CASE @w_yr_ind WHEN 'P' THEN glc_pyb_5 WHEN 'N' THEN glc_nyb_5 ELSE glc_cyb_5 END AS b5,
      CASE @w_yr_ind WHEN 'P' THEN glc_pyb_6 WHEN 'N' THEN glc_nyb_6 ELSE glc_cyb_6 END AS b6,
      CASE @w_yr_ind WHEN 'P' THEN glc_pyb_7 WHEN 'N' THEN glc_nyb_7 ELSE glc_cyb_7 END AS b7,
      CASE @w_yr_ind WHEN 'P' THEN glc_pyb_8 WHEN 'N' THEN glc_nyb_8 ELSE glc_cyb_8 END AS b8,
      CASE @w_yr_ind WHEN 'P' THEN glc_pyb_9 WHEN 'N' THEN glc_nyb_9 ELSE glc_cyb_9 END AS b9,
      CASE @w_yr_ind WHEN 'P' THEN glc_pyb_10 WHEN 'N' THEN glc_nyb_10 ELSE glc_cyb_10 END AS b10,
      CASE @w_yr_ind WHEN 'P' THEN glc_pyb_11 WHEN 'N' THEN glc_nyb_11 ELSE glc_cyb_11 END AS b11,
      CASE @w_yr_ind WHEN 'P' THEN glc_pyb_12 WHEN 'N' THEN glc_nyb_12 ELSE glc_cyb_12 END AS b12,
      CASE @w_yr_ind WHEN 'P' THEN glc_pyb_13 WHEN 'N' THEN glc_nyb_13 ELSE glc_cyb_13 END AS b13
    FROM ChartControl WHERE glc_acct_no = @w_acct_no)) AS decimal(15,2)) AS budget,
  CAST((SELECT sum(m2.movement) FROM m m2 WHERE m2.pno <= m.pno) AS decimal(15,2)) AS balance
FROM m ORDER BY m.pno;
