-- Stand-in for the database procedure: the employees whose logins are among the comma-separated resources p_users,
-- terminated ones only when p_includeTerminated is 'Y', by number (EmployeeDataSet.Employee).
-- Only employees the user may see: no security level, a level among p_sec_levels, or the user's own record.
-- @p_users varchar
-- @p_includeTerminated varchar
-- @p_sec_levels varchar
-- @p_act_user varchar
SELECT * FROM Employee
WHERE instr(',' || ifnull(@p_users, '') || ',', ',' || em_user_id || ',') > 0 AND (@p_includeTerminated = 'Y' OR em_term_da IS NULL)
  AND (ifnull(em_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || em_sec_level || ',') > 0 OR em_user_id = @p_act_user)
ORDER BY em_emp_no;
