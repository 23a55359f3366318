-- Stand-in for the database procedure: who did the work on each matter in the month of p_month: per matter (of the
-- work units p_matter_work_unit_from to p_matter_work_unit_to) and resource (of the work units
-- p_resource_work_unit_from to p_resource_work_unit_to), the units and work value of the costs dated in that month.
-- @p_month datetime
-- @p_matter_work_unit_from varchar
-- @p_matter_work_unit_to varchar
-- @p_resource_work_unit_from varchar
-- @p_resource_work_unit_to varchar
SELECT m.cma_matter, m.cma_desc, m.cma_office, r.re_res_no, r.re_descript, r.re_office,
  round(sum(ifnull(c.mc_units, 0)), 2) AS units, round(sum(ifnull(c.mc_work_value, 0)), 2) AS work_value
FROM Cost_History c JOIN Matter m ON m.cma_matter = c.mc_matter JOIN Resources r ON r.re_res_no = c.mc_ppl
WHERE m.cma_office BETWEEN @p_matter_work_unit_from AND @p_matter_work_unit_to
  AND r.re_office BETWEEN @p_resource_work_unit_from AND @p_resource_work_unit_to
  AND strftime('%Y-%m', c.mc_date) = strftime('%Y-%m', @p_month)
GROUP BY m.cma_matter, r.re_res_no ORDER BY m.cma_office, m.cma_matter, r.re_res_no;
