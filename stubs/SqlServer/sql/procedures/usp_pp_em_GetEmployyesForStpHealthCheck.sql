-- Stand-in for the database procedure: the employees whose details single touch payroll reports this payroll year
-- (from Parameters PP/YB), for the health check of those details (EmployeeDataSet.Employee): those employed at some
-- time in the year (not terminated before it began) and any others paid in it, by number.
SELECT * FROM Employee
WHERE em_term_da IS NULL OR em_term_da >= (SELECT Par_Date FROM Parameters WHERE Par_Type = 'PP' AND Par_Code = 'YB')
  OR EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_emp_no = em_emp_no AND ehp_ybd = (SELECT Par_Date FROM Parameters WHERE Par_Type = 'PP' AND Par_Code = 'YB'))
ORDER BY em_emp_no;
