-- Stand-in for the database procedure: deletes one bank account of an employee if its action date is still the one
-- read (error 50000 if not).
-- @p_action varchar
-- @p_emb_act_date datetime
-- @p_emb_act_user varchar
-- @p_emb_id int
SELECT 'The bank account was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM EmployeeBankAccounts WHERE emb_id = @p_emb_id AND emb_act_date = @p_emb_act_date);
DELETE FROM EmployeeBankAccounts WHERE emb_id = @p_emb_id;
