-- Stand-in for the database procedure: saves the header of a timesheet (pay p_ehp_pay_no of bank p_ehp_bank for
-- employee p_ehp_emp_no). p_action 'Add' inserts it (the pay number must be free in the bank), 'Modify' updates
-- p_ehp_id if its action date is still the one read (error 50000 if not); any other action (the header left
-- unchanged while its lines change) does nothing. A pay without payroll year (ehp_ybd) falls in the current one
-- (Parameters PP/YB).
-- @p_action varchar
-- @p_ehp_act_date datetime
-- @p_ehp_act_usr varchar
-- @p_ehp_audit_no int
-- @p_ehp_bank varchar
-- @p_ehp_chq_no int
-- @p_ehp_chq_no1 varchar
-- @p_ehp_chq_no2 varchar
-- @p_ehp_chq_no3 varchar
-- @p_ehp_chq_no4 varchar
-- @p_ehp_date datetime
-- @p_ehp_ded decimal
-- @p_ehp_emp_no varchar
-- @p_ehp_etp varchar
-- @p_ehp_gross decimal
-- @p_ehp_id int
-- @p_ehp_method varchar
-- @p_ehp_nett decimal
-- @p_ehp_ord_pay decimal
-- @p_ehp_ot_pay decimal
-- @p_ehp_oth_pay decimal
-- @p_ehp_pay_no int
-- @p_ehp_proc varchar
-- @p_ehp_tax decimal
-- @p_ehp_tax_flag varchar
-- @p_ehp_weeks decimal
-- @p_ehp_ybd datetime
-- @p_ehp_date_from datetime
-- @p_ehp_date_to datetime
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', ehp_act_date, '+1 second') FROM Earn_Hist WHERE ehp_id = @p_ehp_id AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'Employee ' || ifnull(@p_ehp_emp_no, '') || ' was not found.' AS "@error"
WHERE @p_action IN ('Add', 'Modify') AND NOT EXISTS (SELECT 1 FROM Employee WHERE em_emp_no = @p_ehp_emp_no);
SELECT 'Pay ' || @p_ehp_pay_no || ' of bank ' || @p_ehp_bank || ' already exists.' AS "@error"
WHERE EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_bank = @p_ehp_bank AND ehp_pay_no = @p_ehp_pay_no AND (@p_action = 'Add' OR (@p_action = 'Modify' AND ehp_id <> @p_ehp_id)));
SELECT 'The timesheet was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_id = @p_ehp_id AND ehp_act_date = @p_ehp_act_date);
INSERT INTO Earn_Hist (ehp_act_date, ehp_act_usr, ehp_audit_no, ehp_bank, ehp_chq_no, ehp_chq_no1, ehp_chq_no2, ehp_chq_no3, ehp_chq_no4, ehp_date,
  ehp_date_from, ehp_date_to, ehp_ded, ehp_emp_no, ehp_etp, ehp_gross, ehp_method, ehp_nett, ehp_ord_pay, ehp_ot_pay, ehp_oth_pay, ehp_pay_no,
  ehp_proc, ehp_tax, ehp_tax_flag, ehp_weeks, ehp_ybd)
SELECT @now, @p_ehp_act_usr, @p_ehp_audit_no, @p_ehp_bank, @p_ehp_chq_no, @p_ehp_chq_no1, @p_ehp_chq_no2, @p_ehp_chq_no3, @p_ehp_chq_no4, @p_ehp_date,
  @p_ehp_date_from, @p_ehp_date_to, @p_ehp_ded, @p_ehp_emp_no, @p_ehp_etp, @p_ehp_gross, @p_ehp_method, @p_ehp_nett, @p_ehp_ord_pay, @p_ehp_ot_pay,
  @p_ehp_oth_pay, @p_ehp_pay_no, @p_ehp_proc, @p_ehp_tax, @p_ehp_tax_flag, @p_ehp_weeks,
  ifnull(@p_ehp_ybd, (SELECT Par_Date FROM Parameters WHERE Par_Type = 'PP' AND Par_Code = 'YB'))
WHERE @p_action = 'Add';
UPDATE Earn_Hist SET ehp_act_date = @now, ehp_act_usr = @p_ehp_act_usr, ehp_audit_no = @p_ehp_audit_no, ehp_bank = @p_ehp_bank,
  ehp_chq_no = @p_ehp_chq_no, ehp_chq_no1 = @p_ehp_chq_no1, ehp_chq_no2 = @p_ehp_chq_no2, ehp_chq_no3 = @p_ehp_chq_no3, ehp_chq_no4 = @p_ehp_chq_no4,
  ehp_date = @p_ehp_date, ehp_date_from = @p_ehp_date_from, ehp_date_to = @p_ehp_date_to, ehp_ded = @p_ehp_ded, ehp_emp_no = @p_ehp_emp_no,
  ehp_etp = @p_ehp_etp, ehp_gross = @p_ehp_gross, ehp_method = @p_ehp_method, ehp_nett = @p_ehp_nett, ehp_ord_pay = @p_ehp_ord_pay,
  ehp_ot_pay = @p_ehp_ot_pay, ehp_oth_pay = @p_ehp_oth_pay, ehp_pay_no = @p_ehp_pay_no, ehp_proc = @p_ehp_proc, ehp_tax = @p_ehp_tax,
  ehp_tax_flag = @p_ehp_tax_flag, ehp_weeks = @p_ehp_weeks, ehp_ybd = ifnull(@p_ehp_ybd, ehp_ybd)
WHERE @p_action = 'Modify' AND ehp_id = @p_ehp_id;
