-- Stand-in for the database procedure: the employees whose wages go to general ledger p_ledger (their GL account
-- starts with it; empty gives all), by number (EmployeeDataSet.Employee); p_max_records 0 gives all.
-- @p_ledger varchar
-- @p_max_records int
SELECT * FROM Employee WHERE ifnull(em_gl_acct, '') LIKE ifnull(@p_ledger, '') || '%'
ORDER BY em_emp_no LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
