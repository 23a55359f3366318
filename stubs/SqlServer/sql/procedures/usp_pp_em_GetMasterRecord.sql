-- Stand-in for the database procedure: the master record of employee p_em_emp_no (EmployeeDataSet.Employee; the
-- manager reads it into EmployeeControl too).
-- @p_em_emp_no varchar
SELECT * FROM Employee WHERE em_emp_no = @p_em_emp_no;
