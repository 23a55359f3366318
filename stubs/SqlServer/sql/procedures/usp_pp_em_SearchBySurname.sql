-- Stand-in for the database procedure: the employees whose surname starts with p_em_surname (any case), by name
-- (EmployeeDataSet.Employee); p_max_records 0 gives all.
-- Only employees the user may see: no security level, a level among p_sec_levels, or the user's own record.
-- @p_em_surname varchar
-- @p_sec_levels varchar
-- @p_act_user varchar
-- @p_max_records int
SELECT * FROM Employee WHERE upper(em_surname) LIKE upper(ifnull(@p_em_surname, '')) || '%' AND (ifnull(em_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || em_sec_level || ',') > 0 OR em_user_id = @p_act_user)
ORDER BY em_surname, em_ch_name, em_emp_no LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
