-- Stand-in for the database procedure: the employees of general ledger p_ledger (their GL account starts with it;
-- empty gives all) paid at one of the pay periods p_em_period1..5 (Employee.em_period), terminated ones only when
-- p_include_terminated is 'Y', by number (EmployeeDataSet.Employee).
-- @p_ledger varchar
-- @p_em_period1 varchar
-- @p_em_period2 varchar
-- @p_em_period3 varchar
-- @p_em_period4 varchar
-- @p_em_period5 varchar
-- @p_include_terminated varchar
SELECT * FROM Employee
WHERE ifnull(em_gl_acct, '') LIKE ifnull(@p_ledger, '') || '%'
  AND em_period IN (@p_em_period1, @p_em_period2, @p_em_period3, @p_em_period4, @p_em_period5)
  AND (@p_include_terminated = 'Y' OR em_term_da IS NULL)
ORDER BY em_emp_no;
