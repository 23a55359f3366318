-- Stand-in for the database procedure: the value of the work done on each matter in the month of p_month_from, for
-- the matters of the work units (cma_office) from p_work_unit_from to p_work_unit_to: units and work value of their
-- costs (Cost_History) dated in that month.
-- @p_month_from datetime
-- @p_work_unit_from varchar
-- @p_work_unit_to varchar
SELECT m.cma_matter, m.cma_desc, m.cma_office, round(sum(ifnull(c.mc_units, 0)), 2) AS units,
  round(sum(ifnull(c.mc_work_value, 0)), 2) AS work_value
FROM Matter m JOIN Cost_History c ON c.mc_matter = m.cma_matter
WHERE m.cma_office BETWEEN @p_work_unit_from AND @p_work_unit_to
  AND strftime('%Y-%m', c.mc_date) = strftime('%Y-%m', @p_month_from)
GROUP BY m.cma_matter ORDER BY m.cma_office, m.cma_matter;
