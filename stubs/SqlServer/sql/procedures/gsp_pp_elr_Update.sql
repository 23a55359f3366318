-- Stand-in for the database procedure: saves one leave register entry of employee p_elr_emp_no. p_action 'Add'
-- inserts it, 'Modify' updates p_elr_id if its action date is still the one read (error 50000 if not). The balance
-- after the entry (elr_bal_lv) is worked out from the register: the hours of every entry of that leave type dated
-- up to it, taken leave ('T') counting against them.
-- @p_action varchar
-- @p_elr_act_date datetime
-- @p_elr_act_usr varchar
-- @p_elr_bal_lv decimal
-- @p_elr_bank varchar
-- @p_elr_date datetime
-- @p_elr_emp_no varchar
-- @p_elr_hours decimal
-- @p_elr_id int
-- @p_elr_nar varchar
-- @p_elr_pay_no int
-- @p_elr_tr_type varchar
-- @p_elr_type varchar
-- @p_elr_audit_no int
-- @p_elr_amount decimal
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', elr_act_date, '+1 second') FROM Leave_Reg WHERE elr_ID = @p_elr_id AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'Employee ' || ifnull(@p_elr_emp_no, '') || ' was not found.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Employee WHERE em_emp_no = @p_elr_emp_no);
SELECT 'The leave type and date are required.' AS "@error" WHERE trim(ifnull(@p_elr_type, '')) = '' OR @p_elr_date IS NULL;
SELECT 'The leave entry was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Leave_Reg WHERE elr_ID = @p_elr_id AND elr_act_date = @p_elr_act_date);
INSERT INTO Leave_Reg (elr_act_date, elr_act_usr, elr_amount, elr_audit_no, elr_bal_lv, elr_bank, elr_date, elr_emp_no, elr_hours, elr_nar,
  elr_pay_no, elr_tr_type, elr_type)
SELECT @now, @p_elr_act_usr, @p_elr_amount, @p_elr_audit_no, 0, @p_elr_bank, @p_elr_date, @p_elr_emp_no, @p_elr_hours, @p_elr_nar,
  @p_elr_pay_no, @p_elr_tr_type, @p_elr_type WHERE @p_action = 'Add';
UPDATE Leave_Reg SET elr_act_date = @now, elr_act_usr = @p_elr_act_usr, elr_amount = @p_elr_amount, elr_audit_no = @p_elr_audit_no,
  elr_bank = @p_elr_bank, elr_date = @p_elr_date, elr_emp_no = @p_elr_emp_no, elr_hours = @p_elr_hours, elr_nar = @p_elr_nar,
  elr_pay_no = @p_elr_pay_no, elr_tr_type = @p_elr_tr_type, elr_type = @p_elr_type
WHERE @p_action = 'Modify' AND elr_ID = @p_elr_id;
UPDATE Leave_Reg SET elr_bal_lv = (SELECT sum(CASE p.elr_tr_type WHEN 'T' THEN -p.elr_hours ELSE p.elr_hours END) FROM Leave_Reg p
    WHERE p.elr_emp_no = Leave_Reg.elr_emp_no AND p.elr_type = Leave_Reg.elr_type
      AND (p.elr_date < Leave_Reg.elr_date OR (p.elr_date = Leave_Reg.elr_date AND p.elr_ID <= Leave_Reg.elr_ID)))
WHERE elr_emp_no = @p_elr_emp_no AND elr_type = @p_elr_type;
