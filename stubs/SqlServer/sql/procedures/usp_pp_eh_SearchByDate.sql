-- Stand-in for the database procedure: the history of employee p_eh_emp_no dated p_eh_date or later whose type
-- matches the LIKE pattern p_eh_type, newest first (EmployeeDataSet.EmployeeHistory).
-- @p_eh_emp_no varchar
-- @p_eh_type varchar
-- @p_eh_date datetime
SELECT eh_ID, eh_act_date, eh_act_usr, eh_code, eh_date, eh_emp_no, eh_nar, eh_provider, eh_type, eh_units
FROM EmployeeHistory WHERE eh_emp_no = @p_eh_emp_no AND eh_type LIKE @p_eh_type AND eh_date >= @p_eh_date
ORDER BY eh_date DESC, eh_ID DESC;
