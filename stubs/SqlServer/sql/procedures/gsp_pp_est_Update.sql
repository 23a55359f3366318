-- Stand-in for the database procedure: saves one standard allowance or deduction of employee p_est_emp_no. p_action
-- 'Add' inserts it, 'Modify' updates p_est_id if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_est_act_date datetime
-- @p_est_act_user varchar
-- @p_est_amt decimal
-- @p_est_emp_no varchar
-- @p_est_id int
-- @p_est_ref_no varchar
-- @p_est_remarks varchar
-- @p_est_type varchar
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', est_act_date, '+1 second') FROM Standard_Allow_Deduct WHERE est_id = @p_est_id AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'Employee ' || ifnull(@p_est_emp_no, '') || ' was not found.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Employee WHERE em_emp_no = @p_est_emp_no);
SELECT 'The standard deduction was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Standard_Allow_Deduct WHERE est_id = @p_est_id AND est_act_date = @p_est_act_date);
INSERT INTO Standard_Allow_Deduct (est_act_date, est_act_user, est_amt, est_emp_no, est_ref_no, est_remarks, est_type)
SELECT @now, @p_est_act_user, @p_est_amt, @p_est_emp_no, @p_est_ref_no, @p_est_remarks, @p_est_type WHERE @p_action = 'Add';
UPDATE Standard_Allow_Deduct SET est_act_date = @now, est_act_user = @p_est_act_user, est_amt = @p_est_amt, est_emp_no = @p_est_emp_no,
  est_ref_no = @p_est_ref_no, est_remarks = @p_est_remarks, est_type = @p_est_type
WHERE @p_action = 'Modify' AND est_id = @p_est_id;
