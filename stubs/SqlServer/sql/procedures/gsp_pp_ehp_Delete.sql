-- Stand-in for the database procedure: deletes timesheet p_ehp_id with its pay items, allowances, deductions and
-- termination payment details if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_ehp_act_date datetime
-- @p_ehp_act_usr varchar
-- @p_ehp_id int
SELECT 'The timesheet was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_id = @p_ehp_id AND ehp_act_date = @p_ehp_act_date);
DELETE FROM Earn_Tran_Det WHERE EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_id = @p_ehp_id AND ehp_bank = etd_bank AND ehp_pay_no = etd_pay_no);
DELETE FROM Earn_Tran_Ded WHERE EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_id = @p_ehp_id AND ehp_bank = etdd_bank_no AND ehp_pay_no = etdd_pay_no);
DELETE FROM Earn_Termination WHERE EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_id = @p_ehp_id AND ehp_bank = etp_bank AND ehp_pay_no = etp_pay_no);
DELETE FROM Earn_Hist WHERE ehp_id = @p_ehp_id;
