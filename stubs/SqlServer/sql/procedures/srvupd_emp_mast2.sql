-- Stand-in for the database procedure: moves employee w_em_emp_no to the new number w_new_emp_no, with everything
-- kept under the number (bank accounts, history, standard deductions, leave and super registers, pays and their
-- details), as w_login_user. The old number must exist and the new one must be free (error 50000 if not).
-- @w_em_emp_no varchar
-- @w_new_emp_no varchar
-- @w_login_user varchar
SELECT 'The new employee number is required.' AS "@error" WHERE trim(ifnull(@w_new_emp_no, '')) = '';
SELECT 'Employee ' || ifnull(@w_em_emp_no, '') || ' was not found.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Employee WHERE em_emp_no = @w_em_emp_no);
SELECT 'Employee ' || @w_new_emp_no || ' already exists.' AS "@error" WHERE EXISTS (SELECT 1 FROM Employee WHERE em_emp_no = @w_new_emp_no);
UPDATE Employee SET em_emp_no = @w_new_emp_no, em_act_usr = @w_login_user,
  em_act_date = max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), strftime('%Y-%m-%d %H:%M:%S.000', em_act_date, '+1 second'))
WHERE em_emp_no = @w_em_emp_no;
UPDATE EmployeeBankAccounts SET emb_emp_no = @w_new_emp_no WHERE emb_emp_no = @w_em_emp_no;
UPDATE EmployeeHistory SET eh_emp_no = @w_new_emp_no WHERE eh_emp_no = @w_em_emp_no;
UPDATE Standard_Allow_Deduct SET est_emp_no = @w_new_emp_no WHERE est_emp_no = @w_em_emp_no;
UPDATE Leave_Reg SET elr_emp_no = @w_new_emp_no WHERE elr_emp_no = @w_em_emp_no;
UPDATE Super_Reg SET es_emp_no = @w_new_emp_no WHERE es_emp_no = @w_em_emp_no;
UPDATE Earn_Hist SET ehp_emp_no = @w_new_emp_no WHERE ehp_emp_no = @w_em_emp_no;
