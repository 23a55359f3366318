-- Stand-in for the database procedure: employee p_em_emp_no (EmployeeDataSet.Employee).
-- @p_em_emp_no varchar
SELECT * FROM Employee WHERE em_emp_no = @p_em_emp_no;
