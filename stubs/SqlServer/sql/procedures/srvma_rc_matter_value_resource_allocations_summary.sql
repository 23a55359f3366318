-- Stand-in for the database procedure: the work of each resource (of the work units p_resource_work_unit_from to
-- p_resource_work_unit_to) on the matters of the work units p_matter_work_unit_from to p_matter_work_unit_to in the
-- months from p_month_from to p_month_to: its number of matters, units and work value.
-- @p_month_from datetime
-- @p_month_to datetime
-- @p_matter_work_unit_from varchar
-- @p_matter_work_unit_to varchar
-- @p_resource_work_unit_from varchar
-- @p_resource_work_unit_to varchar
SELECT r.re_res_no, r.re_descript, r.re_office, count(DISTINCT c.mc_matter) AS matters,
  round(sum(ifnull(c.mc_units, 0)), 2) AS units, round(sum(ifnull(c.mc_work_value, 0)), 2) AS work_value
FROM Cost_History c JOIN Matter m ON m.cma_matter = c.mc_matter JOIN Resources r ON r.re_res_no = c.mc_ppl
WHERE m.cma_office BETWEEN @p_matter_work_unit_from AND @p_matter_work_unit_to
  AND r.re_office BETWEEN @p_resource_work_unit_from AND @p_resource_work_unit_to
  AND strftime('%Y-%m', c.mc_date) BETWEEN strftime('%Y-%m', @p_month_from) AND strftime('%Y-%m', @p_month_to)
GROUP BY r.re_res_no ORDER BY r.re_office, r.re_res_no;
