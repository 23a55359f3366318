-- Stand-in for the database procedure: the employee whose login (resource) is p_user_id (EmployeeDataSet.Employee).
-- @p_user_id varchar
SELECT * FROM Employee WHERE em_user_id = @p_user_id ORDER BY em_emp_no;
