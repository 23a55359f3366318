-- Stand-in for the database procedure: the productivity of the resources of the work units p_work_unit_from to
-- p_work_unit_to in each month from p_month_from to p_month_to: units and work value of their costs (Cost_History)
-- and the number of matters worked on.
-- @p_month_from datetime
-- @p_month_to datetime
-- @p_work_unit_from varchar
-- @p_work_unit_to varchar
SELECT r.re_res_no, r.re_descript, r.re_office, strftime('%Y-%m', c.mc_date) AS month,
  count(DISTINCT c.mc_matter) AS matters, round(sum(ifnull(c.mc_units, 0)), 2) AS units,
  round(sum(ifnull(c.mc_work_value, 0)), 2) AS work_value
FROM Cost_History c JOIN Resources r ON r.re_res_no = c.mc_ppl
WHERE r.re_office BETWEEN @p_work_unit_from AND @p_work_unit_to
  AND strftime('%Y-%m', c.mc_date) BETWEEN strftime('%Y-%m', @p_month_from) AND strftime('%Y-%m', @p_month_to)
GROUP BY r.re_res_no, strftime('%Y-%m', c.mc_date) ORDER BY r.re_office, r.re_res_no, month;
