-- Stand-in for the database procedure: saves one history entry (training, review, licence, ...) of employee
-- p_eh_emp_no. p_action 'Add' inserts it, 'Modify' updates p_eh_id if its action date is still the one read
-- (error 50000 if not). The employee must exist and the entry needs a type and a date.
-- @p_action varchar
-- @p_eh_act_date datetime
-- @p_eh_act_usr varchar
-- @p_eh_code varchar
-- @p_eh_date datetime
-- @p_eh_emp_no varchar
-- @p_eh_id int
-- @p_eh_nar varchar
-- @p_eh_provider varchar
-- @p_eh_type varchar
-- @p_eh_units decimal
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', eh_act_date, '+1 second') FROM EmployeeHistory WHERE eh_ID = @p_eh_id AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'Employee ' || ifnull(@p_eh_emp_no, '') || ' was not found.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Employee WHERE em_emp_no = @p_eh_emp_no);
SELECT 'The history type and date are required.' AS "@error" WHERE trim(ifnull(@p_eh_type, '')) = '' OR @p_eh_date IS NULL;
SELECT 'The employee history was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM EmployeeHistory WHERE eh_ID = @p_eh_id AND eh_act_date = @p_eh_act_date);
INSERT INTO EmployeeHistory (eh_act_date, eh_act_usr, eh_code, eh_date, eh_emp_no, eh_nar, eh_provider, eh_type, eh_units)
SELECT @now, @p_eh_act_usr, @p_eh_code, @p_eh_date, @p_eh_emp_no, @p_eh_nar, @p_eh_provider, @p_eh_type, @p_eh_units WHERE @p_action = 'Add';
UPDATE EmployeeHistory SET eh_act_date = @now, eh_act_usr = @p_eh_act_usr, eh_code = @p_eh_code, eh_date = @p_eh_date, eh_emp_no = @p_eh_emp_no,
  eh_nar = @p_eh_nar, eh_provider = @p_eh_provider, eh_type = @p_eh_type, eh_units = @p_eh_units
WHERE @p_action = 'Modify' AND eh_ID = @p_eh_id;
