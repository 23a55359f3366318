-- Stand-in for the database procedure: the earnings summary of employee p_ees_emp_no (EmpEarnSumSearchDataSet
-- .EarningsSummary): for each payroll year of its pays (Earn_Hist.ehp_ybd), latest first, the number of pays and their
-- gross, tax, deductions and nett, with the reportable fringe benefits kept for the current ('C', Parameters PP/YB)
-- or prior ('P') year; p_max_records 0 gives all years.
-- @p_ees_emp_no varchar
-- @p_max_records int
SELECT max(Par_Date) AS "@current", strftime('%Y-%m-%d %H:%M:%S.000', max(Par_Date), '-1 year') AS "@prior"
FROM Parameters WHERE Par_Type = 'PP' AND Par_Code = 'YB';
SELECT s.*, ifnull(f.ees_fbt, 0) AS ees_fbt FROM (
  SELECT ehp_emp_no AS ees_emp_no, ehp_ybd AS ees_ybd,
    CASE ehp_ybd WHEN @current THEN 'C' WHEN @prior THEN 'P' ELSE '' END AS ees_year, count(*) AS ees_pays,
    CAST(sum(ehp_gross) AS decimal(15,2)) AS ees_gross, CAST(sum(ehp_tax) AS decimal(15,2)) AS ees_tax,
    CAST(sum(ehp_ded) AS decimal(15,2)) AS ees_ded, CAST(sum(ehp_nett) AS decimal(15,2)) AS ees_nett
  FROM Earn_Hist WHERE ehp_emp_no = @p_ees_emp_no GROUP BY ehp_emp_no, ehp_ybd) s
LEFT JOIN EarningsSummary f ON f.ees_emp_no = s.ees_emp_no AND f.ees_year = s.ees_year
ORDER BY s.ees_ybd DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
