-- Stand-in for the database procedure: checks employee p_emp_no before it is made a non-employee (employment basis
-- 'N', whom single touch payroll does not report): one row, w_err_found 1 with the reason in w_err_msg when the
-- employee is unknown or has pays in the current payroll year (Parameters PP/YB), else w_err_found 0 and an empty
-- message.
-- @p_emp_no varchar
SELECT CASE WHEN e.em_emp_no IS NULL OR x.ehp_emp_no IS NOT NULL THEN 1 ELSE 0 END AS w_err_found,
  CASE WHEN e.em_emp_no IS NULL THEN 'Employee ' || @p_emp_no || ' was not found.'
    WHEN x.ehp_emp_no IS NOT NULL THEN 'Employee ' || @p_emp_no || ' has pays this payroll year.'
    ELSE '' END AS w_err_msg
FROM (SELECT @p_emp_no AS emp_no) p
LEFT JOIN Employee e ON e.em_emp_no = p.emp_no
LEFT JOIN (SELECT ehp_emp_no FROM Earn_Hist WHERE ehp_emp_no = @p_emp_no
  AND ehp_ybd = (SELECT Par_Date FROM Parameters WHERE Par_Type = 'PP' AND Par_Code = 'YB') LIMIT 1) x ON 1 = 1;
