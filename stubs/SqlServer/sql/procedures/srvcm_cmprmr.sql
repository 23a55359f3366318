-- Stand-in for the database procedure: the management workbench reports for the groups w_from to w_to (empty: open)
-- of w_seq ('P' the matter's partner, 'O' its office, otherwise the work unit: a cost's mc_work_unit, a matter's
-- cma_work_typ), one row per group (level 4: per fee earner, debtors per partner), for period w_per_no of the year w_year_ind ('C' current, 'P' prior;
-- parameter 00/YBD gives its start, periods are months). Every report has the same columns: 'Productivity' hours recorded
-- (time, mc_tr_type 'T') in the period and year to date with their value; 'Fee Performance' fees billed (mc_bill_flag 'B',
-- not disbursements) in the period and year to date; 'Aged WIP' unbilled costs and 'Aged Debtors' open item balances
-- by age at the period's end (current, 30, 60, 90 days and over, total); 'Days WIP' and 'Days Debtors' the average value
-- recorded (billed) a day this year, the balance, and the days it stands for; 'Trend' one row per period to w_per_no:
-- fees billed, value recorded, billed to date. A second result holds the period's notes on the report (BudgetNotes of
-- type w_report).
-- @w_report varchar
-- @w_seq varchar
-- @w_from varchar
-- @w_to varchar
-- @w_year_ind varchar
-- @w_per_no int
-- @w_level int
WITH y AS (SELECT date(Par_Date, CASE WHEN @w_year_ind = 'P' THEN '-1 year' ELSE '+0 days' END) AS ybd
  FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'YBD'),
pr AS (SELECT ybd, min(date('now', 'localtime'), date(ybd, '+' || @w_per_no || ' months', '-1 day')) AS asat,
  julianday(min(date('now', 'localtime'), date(ybd, '+' || @w_per_no || ' months', '-1 day'))) - julianday(ybd) + 1 AS days FROM y),
cost AS (SELECT * FROM (SELECT CASE WHEN @w_seq = 'P' THEN m.cma_partner WHEN @w_seq = 'O' THEN m.cma_office
    ELSE c.mc_work_unit END AS g, CASE WHEN @w_level = 4 THEN c.mc_person_no WHEN @w_seq = 'P' THEN m.cma_partner
    WHEN @w_seq = 'O' THEN m.cma_office ELSE c.mc_work_unit END AS k, date(c.mc_date) AS d, ifnull(c.mc_units, 0) AS units,
    ifnull(c.mc_amount, 0) AS amount, ifnull(c.mc_tr_type, '') AS tr, ifnull(c.mc_bill_flag, '') AS billed, c.mc_pno AS pno,
    date(c.mc_ybd) AS ybd FROM Cost_History c LEFT JOIN Matter m ON m.cma_matter = c.mc_matter)
  WHERE (ifnull(@w_from, '') = '' OR g >= @w_from) AND (ifnull(@w_to, '') = '' OR g <= @w_to)),
debt AS (SELECT * FROM (SELECT CASE WHEN @w_seq = 'P' THEN m.cma_partner WHEN @w_seq = 'O' THEN m.cma_office
    ELSE m.cma_work_typ END AS g, CASE WHEN @w_level = 4 OR @w_seq = 'P' THEN m.cma_partner WHEN @w_seq = 'O' THEN m.cma_office
    ELSE m.cma_work_typ END AS k, date(o.moi_date) AS d, o.moi_balance AS amount
    FROM OpenItem o LEFT JOIN Matter m ON m.cma_matter = o.moi_matter WHERE ifnull(o.moi_balance, 0) <> 0)
  WHERE (ifnull(@w_from, '') = '' OR g >= @w_from) AND (ifnull(@w_to, '') = '' OR g <= @w_to)),
aged AS (SELECT cost.k, julianday(pr.asat) - julianday(cost.d) AS age, cost.amount FROM cost, pr
    WHERE @w_report = 'Aged WIP' AND cost.billed = '' AND cost.d <= pr.asat
  UNION ALL SELECT debt.k, julianday(pr.asat) - julianday(debt.d), debt.amount FROM debt, pr
    WHERE @w_report = 'Aged Debtors' AND debt.d <= pr.asat),
daily AS (SELECT cost.k, CASE WHEN cost.ybd = pr.ybd AND cost.pno <= @w_per_no AND cost.tr <> 'D'
      AND ((@w_report = 'Days WIP') OR cost.billed = 'B') THEN cost.amount ELSE 0 END / pr.days AS pv,
    CASE WHEN @w_report = 'Days WIP' AND cost.billed = '' AND cost.d <= pr.asat THEN cost.amount ELSE 0 END AS cur
  FROM cost, pr WHERE @w_report IN ('Days WIP', 'Days Debtors')
  UNION ALL SELECT debt.k, 0, debt.amount FROM debt, pr WHERE @w_report = 'Days Debtors' AND debt.d <= pr.asat),
r AS (
  SELECT cost.k, sum(CASE WHEN cost.pno = @w_per_no THEN cost.units ELSE 0 END) AS pv, sum(cost.units) AS yv, 0 AS cur, 0 AS d30,
    0 AS d60, 0 AS d90, sum(cost.amount) AS tot
  FROM cost, pr WHERE @w_report = 'Productivity' AND cost.tr = 'T' AND cost.ybd = pr.ybd AND cost.pno <= @w_per_no GROUP BY cost.k
  UNION ALL
  SELECT cost.k, sum(CASE WHEN cost.pno = @w_per_no THEN cost.amount ELSE 0 END), sum(cost.amount), 0, 0, 0, 0, sum(cost.amount)
  FROM cost, pr WHERE @w_report = 'Fee Performance' AND cost.billed = 'B' AND cost.tr <> 'D' AND cost.ybd = pr.ybd
    AND cost.pno <= @w_per_no GROUP BY cost.k
  UNION ALL
  SELECT k, 0, 0, sum(CASE WHEN age < 30 THEN amount ELSE 0 END), sum(CASE WHEN age >= 30 AND age < 60 THEN amount ELSE 0 END),
    sum(CASE WHEN age >= 60 AND age < 90 THEN amount ELSE 0 END), sum(CASE WHEN age >= 90 THEN amount ELSE 0 END), sum(amount)
  FROM aged GROUP BY k
  UNION ALL
  SELECT k, sum(pv), 0, sum(cur), 0, 0, 0, CASE WHEN sum(pv) <> 0 THEN sum(cur) / sum(pv) ELSE 0 END FROM daily GROUP BY k
  UNION ALL
  SELECT CAST(p.pno AS varchar), (SELECT ifnull(sum(amount), 0) FROM cost, pr WHERE cost.ybd = pr.ybd AND cost.pno = p.pno
      AND cost.billed = 'B' AND cost.tr <> 'D'),
    (SELECT ifnull(sum(amount), 0) FROM cost, pr WHERE cost.ybd = pr.ybd AND cost.pno = p.pno AND cost.tr <> 'D'), 0, 0, 0, 0,
    (SELECT ifnull(sum(amount), 0) FROM cost, pr WHERE cost.ybd = pr.ybd AND cost.pno <= p.pno AND cost.billed = 'B' AND cost.tr <> 'D')
  FROM (WITH RECURSIVE n(pno) AS (SELECT 1 UNION ALL SELECT pno + 1 FROM n WHERE pno < @w_per_no) SELECT pno FROM n) p
  WHERE @w_report = 'Trend')
SELECT r.k AS code, ifnull(re.re_descript, r.k) AS descript, round(r.pv, 2) AS period_value, round(r.yv, 2) AS ytd_value,
  round(r.cur, 2) AS current_value, round(r.d30, 2) AS days_30, round(r.d60, 2) AS days_60, round(r.d90, 2) AS days_90,
  round(r.tot, 2) AS total
FROM r LEFT JOIN Resources re ON re.re_res_no = r.k
ORDER BY CASE WHEN @w_report = 'Trend' THEN CAST(r.k AS int) END, r.k;
SELECT pn_code, pn_notes FROM BudgetNotes WHERE pn_type = @w_report AND CAST(pn_pno AS int) = @w_per_no ORDER BY pn_code, pn_id;
