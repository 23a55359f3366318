-- Stand-in for the database procedure: the employee number of file number p_em_file_no (no row for an unknown one).
-- @p_em_file_no int
SELECT em_emp_no FROM Employee WHERE em_file_no = @p_em_file_no;
