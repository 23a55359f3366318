-- Stand-in for the database procedure: the daily summary of author p_user_id for today, this month, this year and
-- last month (one row each, column period; months are the periods of the financial year from 00/YBD's Par_Date, else
-- 1 January): the work value and units of their time lines (Cost_History type T) dated in the period, split into
-- chargeable, non-chargeable productive (an activity whose AC parameter has Par_Flag 'Y') and non-chargeable
-- non-productive (a matter of charge type 'N'), with their totals; the units targets of their budget for that
-- financial year (Resource_Targets: rt_total_units_N and rt_units_N of period N, the year's rt_gtotal_units and the
-- sum of its rt_units_N, a day's share rt_no_days_N of its month's) and the variances from them; and the movement of
-- their work in progress (time amounts): opening (dated before the period and not billed or written off before it),
-- work done, written off (bill flag W) and billed (bill flag B) in the period by their action date, and closing.
-- @p_user_id varchar
WITH y AS (SELECT coalesce((SELECT date(Par_Date) FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'YBD'),
    date('now', 'localtime', 'start of year')) AS ybd, date('now', 'localtime') AS today),
p AS (SELECT ybd, today, (CAST(strftime('%Y', today) AS int) - CAST(strftime('%Y', ybd) AS int)) * 12
    + CAST(strftime('%m', today) AS int) - CAST(strftime('%m', ybd) AS int) + 1 AS n FROM y),
periods AS (
  SELECT 1 AS seq, 'Today' AS period, today AS dfrom, today AS dto, n AS pno, ybd FROM p
  UNION ALL SELECT 2, 'Month', date(ybd, '+' || (n - 1) || ' months'), today, n, ybd FROM p
  UNION ALL SELECT 3, 'Year', ybd, today, n, ybd FROM p
  UNION ALL SELECT 4, 'Last Month', date(ybd, '+' || (n - 2) || ' months'), date(ybd, '+' || (n - 1) || ' months', '-1 day'), n - 1, ybd FROM p),
t AS (SELECT h.*, CASE WHEN m.cma_chg_type = 'N' THEN 'NP' WHEN a.Par_Flag = 'Y' THEN 'NC' ELSE 'C' END AS kind
  FROM Cost_History h LEFT JOIN Matter m ON m.cma_matter = h.mc_matter
  LEFT JOIN Parameters a ON a.Par_Type = 'AC' AND a.Par_Code = h.mc_exp_type
  WHERE h.mc_ppl = @p_user_id AND h.mc_tr_type = 'T'),
s AS (SELECT d.seq, d.period,
  (SELECT ifnull(sum(mc_work_value), 0) FROM t WHERE kind = 'C' AND date(mc_date) BETWEEN d.dfrom AND d.dto) AS chargeable_work,
  (SELECT ifnull(sum(mc_work_value), 0) FROM t WHERE kind = 'NC' AND date(mc_date) BETWEEN d.dfrom AND d.dto) AS nc_productive_work,
  (SELECT ifnull(sum(mc_work_value), 0) FROM t WHERE kind = 'NP' AND date(mc_date) BETWEEN d.dfrom AND d.dto) AS nc_non_productive_work,
  (SELECT ifnull(sum(mc_units), 0) FROM t WHERE kind = 'C' AND date(mc_date) BETWEEN d.dfrom AND d.dto) AS chargeable_units,
  (SELECT ifnull(sum(mc_units), 0) FROM t WHERE kind = 'NC' AND date(mc_date) BETWEEN d.dfrom AND d.dto) AS nc_productive_units,
  (SELECT ifnull(sum(mc_units), 0) FROM t WHERE kind = 'NP' AND date(mc_date) BETWEEN d.dfrom AND d.dto) AS nc_non_productive_units,
  ifnull((SELECT CASE WHEN d.seq = 3 THEN rt_gtotal_units
      ELSE CASE d.pno WHEN 1 THEN rt_total_units_1 WHEN 2 THEN rt_total_units_2 WHEN 3 THEN rt_total_units_3 WHEN 4 THEN rt_total_units_4 WHEN 5 THEN rt_total_units_5 WHEN 6 THEN rt_total_units_6 WHEN 7 THEN rt_total_units_7 WHEN 8 THEN rt_total_units_8 WHEN 9 THEN rt_total_units_9 WHEN 10 THEN rt_total_units_10 WHEN 11 THEN rt_total_units_11 WHEN 12 THEN rt_total_units_12 WHEN 13 THEN rt_total_units_13 END * CASE WHEN d.seq = 1 THEN 1.0 / nullif(CASE d.pno WHEN 1 THEN rt_no_days_1 WHEN 2 THEN rt_no_days_2 WHEN 3 THEN rt_no_days_3 WHEN 4 THEN rt_no_days_4 WHEN 5 THEN rt_no_days_5 WHEN 6 THEN rt_no_days_6 WHEN 7 THEN rt_no_days_7 WHEN 8 THEN rt_no_days_8 WHEN 9 THEN rt_no_days_9 WHEN 10 THEN rt_no_days_10 WHEN 11 THEN rt_no_days_11 WHEN 12 THEN rt_no_days_12 WHEN 13 THEN rt_no_days_13 END, 0) ELSE 1 END END
    FROM Resource_Targets WHERE rt_res_no = @p_user_id AND date(rt_ybd) = d.ybd), 0) AS target,
  ifnull((SELECT CASE WHEN d.seq = 3 THEN ifnull(rt_units_1, 0) + ifnull(rt_units_2, 0) + ifnull(rt_units_3, 0) + ifnull(rt_units_4, 0) + ifnull(rt_units_5, 0) + ifnull(rt_units_6, 0) + ifnull(rt_units_7, 0) + ifnull(rt_units_8, 0) + ifnull(rt_units_9, 0) + ifnull(rt_units_10, 0) + ifnull(rt_units_11, 0) + ifnull(rt_units_12, 0) + ifnull(rt_units_13, 0)
      ELSE CASE d.pno WHEN 1 THEN rt_units_1 WHEN 2 THEN rt_units_2 WHEN 3 THEN rt_units_3 WHEN 4 THEN rt_units_4 WHEN 5 THEN rt_units_5 WHEN 6 THEN rt_units_6 WHEN 7 THEN rt_units_7 WHEN 8 THEN rt_units_8 WHEN 9 THEN rt_units_9 WHEN 10 THEN rt_units_10 WHEN 11 THEN rt_units_11 WHEN 12 THEN rt_units_12 WHEN 13 THEN rt_units_13 END * CASE WHEN d.seq = 1 THEN 1.0 / nullif(CASE d.pno WHEN 1 THEN rt_no_days_1 WHEN 2 THEN rt_no_days_2 WHEN 3 THEN rt_no_days_3 WHEN 4 THEN rt_no_days_4 WHEN 5 THEN rt_no_days_5 WHEN 6 THEN rt_no_days_6 WHEN 7 THEN rt_no_days_7 WHEN 8 THEN rt_no_days_8 WHEN 9 THEN rt_no_days_9 WHEN 10 THEN rt_no_days_10 WHEN 11 THEN rt_no_days_11 WHEN 12 THEN rt_no_days_12 WHEN 13 THEN rt_no_days_13 END, 0) ELSE 1 END END
    FROM Resource_Targets WHERE rt_res_no = @p_user_id AND date(rt_ybd) = d.ybd), 0) AS chargeable_target,
  (SELECT ifnull(sum(mc_amount), 0) FROM t WHERE date(mc_date) < d.dfrom
    AND (ifnull(mc_bill_flag, '') = '' OR date(mc_act_date) >= d.dfrom)) AS opening_wip,
  (SELECT ifnull(sum(mc_amount), 0) FROM t WHERE date(mc_date) BETWEEN d.dfrom AND d.dto) AS work_done,
  (SELECT ifnull(sum(mc_amount), 0) FROM t WHERE mc_bill_flag = 'W' AND date(mc_act_date) BETWEEN d.dfrom AND d.dto) AS fee_write_off,
  (SELECT ifnull(sum(mc_amount), 0) FROM t WHERE mc_bill_flag = 'B' AND date(mc_act_date) BETWEEN d.dfrom AND d.dto) AS fees_billed
  FROM periods d)
SELECT period, chargeable_work, nc_productive_work, nc_non_productive_work,
  chargeable_work + nc_productive_work + nc_non_productive_work AS total_value,
  chargeable_units, nc_productive_units, nc_non_productive_units,
  chargeable_units + nc_productive_units + nc_non_productive_units AS total_units,
  round(target, 2) AS target, round(chargeable_units + nc_productive_units + nc_non_productive_units - target, 2) AS variance,
  round(chargeable_target, 2) AS chargeable_target, round(chargeable_units - chargeable_target, 2) AS chargeable_variance,
  opening_wip, work_done, fee_write_off, fees_billed, opening_wip + work_done - fee_write_off - fees_billed AS closing_wip
FROM s ORDER BY seq;
