-- Stand-in for the database procedure: saves one superannuation register entry (a contribution of type es_type, e.g.
-- 'SG' guarantee, on ordinary pay es_ord_pay) of employee p_es_emp_no. p_action 'Add' inserts it, 'Modify' updates
-- p_es_id if its action date is still the one read (error 50000 if not). The employee must exist; an entry without
-- payroll year (es_ybd) falls in the current one (Parameters PP/YB).
-- @p_action varchar
-- @p_es_act_date datetime
-- @p_es_act_usr varchar
-- @p_es_amount decimal
-- @p_es_date datetime
-- @p_es_emp_no varchar
-- @p_es_id int
-- @p_es_nar varchar
-- @p_es_ord_pay decimal
-- @p_es_ord_units decimal
-- @p_es_ref_no varchar
-- @p_es_audit_no int
-- @p_es_type varchar
-- @p_es_ybd datetime
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', es_act_date, '+1 second') FROM Super_Reg WHERE es_ID = @p_es_id AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'Employee ' || ifnull(@p_es_emp_no, '') || ' was not found.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Employee WHERE em_emp_no = @p_es_emp_no);
SELECT 'The contribution type and date are required.' AS "@error" WHERE trim(ifnull(@p_es_type, '')) = '' OR @p_es_date IS NULL;
SELECT 'The superannuation entry was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Super_Reg WHERE es_ID = @p_es_id AND es_act_date = @p_es_act_date);
INSERT INTO Super_Reg (es_act_date, es_act_usr, es_amount, es_audit_no, es_date, es_emp_no, es_nar, es_ord_pay, es_ord_units, es_ref_no, es_type, es_ybd)
SELECT @now, @p_es_act_usr, @p_es_amount, @p_es_audit_no, @p_es_date, @p_es_emp_no, @p_es_nar, @p_es_ord_pay, @p_es_ord_units, @p_es_ref_no, @p_es_type,
  ifnull(@p_es_ybd, (SELECT Par_Date FROM Parameters WHERE Par_Type = 'PP' AND Par_Code = 'YB'))
WHERE @p_action = 'Add';
UPDATE Super_Reg SET es_act_date = @now, es_act_usr = @p_es_act_usr, es_amount = @p_es_amount, es_audit_no = @p_es_audit_no, es_date = @p_es_date,
  es_emp_no = @p_es_emp_no, es_nar = @p_es_nar, es_ord_pay = @p_es_ord_pay, es_ord_units = @p_es_ord_units, es_ref_no = @p_es_ref_no,
  es_type = @p_es_type, es_ybd = ifnull(@p_es_ybd, es_ybd)
WHERE @p_action = 'Modify' AND es_ID = @p_es_id;
