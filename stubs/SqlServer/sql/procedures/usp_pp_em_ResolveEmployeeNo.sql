-- Stand-in for the database procedure: the file number of employee p_em_emp_no (no row for an unknown employee).
-- @p_em_emp_no varchar
SELECT em_file_no FROM Employee WHERE em_emp_no = @p_em_emp_no;
