-- Stand-in for the database procedure: the employees with a history entry of type p_eh_type (and code p_eh_code,
-- when given) dated from p_eh_date_from to p_eh_date_to, by number (EmployeeDataSet.Employee); p_max_records 0
-- gives all.
-- Only employees the user may see: no security level, a level among p_sec_levels, or the user's own record.
-- @p_eh_type varchar
-- @p_eh_code varchar
-- @p_eh_date_from datetime
-- @p_eh_date_to datetime
-- @p_sec_levels varchar
-- @p_act_user varchar
-- @p_max_records int
SELECT * FROM Employee
WHERE EXISTS (SELECT 1 FROM EmployeeHistory WHERE eh_emp_no = em_emp_no AND eh_type = @p_eh_type
    AND (ifnull(@p_eh_code, '') = '' OR eh_code = @p_eh_code) AND eh_date >= @p_eh_date_from AND eh_date <= @p_eh_date_to)
  AND (ifnull(em_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || em_sec_level || ',') > 0 OR em_user_id = @p_act_user)
ORDER BY em_emp_no LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
