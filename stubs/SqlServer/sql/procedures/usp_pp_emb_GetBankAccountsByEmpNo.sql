-- Stand-in for the database procedure: the bank accounts that employee p_emb_emp_no's pay is split into, in their
-- order (EmployeeDataSet.EmployeeBankAccounts).
-- @p_emb_emp_no varchar
SELECT emb_id, emb_act_date, emb_act_user, emb_db_acct, emb_db_amount, emb_db_bank, emb_db_branch, emb_db_name, emb_seq
FROM EmployeeBankAccounts WHERE emb_emp_no = @p_emb_emp_no ORDER BY emb_seq, emb_id;
