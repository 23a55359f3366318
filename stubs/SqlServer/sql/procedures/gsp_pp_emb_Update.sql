-- Stand-in for the database procedure: saves one bank account of employee p_emb_emp_no. p_action 'Add' inserts it,
-- 'Modify' updates account p_emb_id if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_emb_act_date datetime
-- @p_emb_act_user varchar
-- @p_emb_db_acct varchar
-- @p_emb_db_amount varchar
-- @p_emb_db_bank varchar
-- @p_emb_db_branch varchar
-- @p_emb_db_name varchar
-- @p_emb_emp_no varchar
-- @p_emb_id int
-- @p_emb_seq varchar
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', emb_act_date, '+1 second') FROM EmployeeBankAccounts WHERE emb_id = @p_emb_id AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'Employee ' || ifnull(@p_emb_emp_no, '') || ' was not found.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Employee WHERE em_emp_no = @p_emb_emp_no);
SELECT 'The bank account was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM EmployeeBankAccounts WHERE emb_id = @p_emb_id AND emb_act_date = @p_emb_act_date);
INSERT INTO EmployeeBankAccounts (emb_emp_no, emb_act_date, emb_act_user, emb_db_acct, emb_db_amount, emb_db_bank, emb_db_branch, emb_db_name, emb_seq)
SELECT @p_emb_emp_no, @now, @p_emb_act_user, @p_emb_db_acct, @p_emb_db_amount, @p_emb_db_bank, @p_emb_db_branch, @p_emb_db_name, @p_emb_seq
WHERE @p_action = 'Add';
UPDATE EmployeeBankAccounts SET emb_emp_no = @p_emb_emp_no, emb_act_date = @now, emb_act_user = @p_emb_act_user, emb_db_acct = @p_emb_db_acct,
  emb_db_amount = @p_emb_db_amount, emb_db_bank = @p_emb_db_bank, emb_db_branch = @p_emb_db_branch, emb_db_name = @p_emb_db_name, emb_seq = @p_emb_seq
WHERE @p_action = 'Modify' AND emb_id = @p_emb_id;
