-- Stand-in for the database procedure: the employee master record of login p_em_user_id (EmployeeDataSet.Employee);
-- with p_error_if_absent 'Y' a user who is no employee fails the call (error 50000).
-- @p_em_user_id varchar
-- @p_error_if_absent varchar = 'Y'
SELECT 'User ' || ifnull(@p_em_user_id, '') || ' is not an employee.' AS "@error"
WHERE @p_error_if_absent = 'Y' AND NOT EXISTS (SELECT 1 FROM Employee WHERE em_user_id = @p_em_user_id);
SELECT * FROM Employee WHERE em_user_id = @p_em_user_id ORDER BY em_emp_no LIMIT 1;
