-- Stand-in for the database procedure: employee history entry p_eh_id (EmployeeDataSet.EmployeeHistory).
-- @p_eh_id int
SELECT eh_ID, eh_act_date, eh_act_usr, eh_code, eh_date, eh_emp_no, eh_nar, eh_provider, eh_type, eh_units
FROM EmployeeHistory WHERE eh_ID = @p_eh_id;
