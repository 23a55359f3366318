-- Stand-in for the database procedure: raises leave accruals of type w_type (e.g. 'LA' annual leave) as at w_date for
-- the employees numbered w_emp_from to w_emp_to (empty ends are open) of employment class w_cl (em_cl; empty gives
-- all) still employed on that date: w_accr_days days each, a day being a fifth of the employee's weekly hours
-- (em_units), valued at the employee's rate. Employees already accrued that type on that date are left out. Returns
-- the accruals (employee, name, type, hours, value and the balance after them); w_update 'Y' also writes them to the
-- leave register (elr_tr_type 'A') as w_login_user, any other value only lists them.
-- @w_login_user varchar
-- @w_emp_from varchar
-- @w_emp_to varchar
-- @w_type varchar
-- @w_accr_days decimal
-- @w_date datetime
-- @w_update varchar
-- @w_cl varchar
SELECT 'The leave type is required.' AS "@error" WHERE trim(ifnull(@w_type, '')) = '';
SELECT 'The days to accrue must be more than nil.' AS "@error" WHERE ifnull(@w_accr_days, 0) <= 0;
CREATE TEMP TABLE IF NOT EXISTS leave_accruals (elr_emp_no varchar, em_name varchar, elr_type varchar, elr_hours decimal, elr_amount decimal,
  elr_bal_lv decimal);
DELETE FROM leave_accruals;
INSERT INTO leave_accruals
SELECT e.em_emp_no, trim(ifnull(e.em_ch_name, '') || ' ' || ifnull(e.em_surname, '')), @w_type, round(@w_accr_days * ifnull(e.em_units, 0) / 5.0, 2),
  round(round(@w_accr_days * ifnull(e.em_units, 0) / 5.0, 2) * ifnull(e.em_rate, 0), 2),
  ifnull((SELECT sum(CASE r.elr_tr_type WHEN 'T' THEN -r.elr_hours ELSE r.elr_hours END) FROM Leave_Reg r
    WHERE r.elr_emp_no = e.em_emp_no AND r.elr_type = @w_type AND r.elr_date <= @w_date), 0) + round(@w_accr_days * ifnull(e.em_units, 0) / 5.0, 2)
FROM Employee e
WHERE (ifnull(@w_emp_from, '') = '' OR e.em_emp_no >= @w_emp_from) AND (ifnull(@w_emp_to, '') = '' OR e.em_emp_no <= @w_emp_to)
  AND (ifnull(@w_cl, '') = '' OR e.em_cl = @w_cl) AND (e.em_term_da IS NULL OR e.em_term_da >= @w_date)
  AND (e.em_hire_da IS NULL OR e.em_hire_da <= @w_date)
  AND NOT EXISTS (SELECT 1 FROM Leave_Reg r WHERE r.elr_emp_no = e.em_emp_no AND r.elr_type = @w_type AND r.elr_tr_type = 'A' AND r.elr_date = @w_date);
INSERT INTO Leave_Reg (elr_act_date, elr_act_usr, elr_amount, elr_audit_no, elr_bal_lv, elr_bank, elr_date, elr_emp_no, elr_hours, elr_nar,
  elr_pay_no, elr_tr_type, elr_type)
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @w_login_user, elr_amount, 0, elr_bal_lv, '', @w_date, elr_emp_no, elr_hours,
  'Accrual of ' || @w_accr_days || ' days', 0, 'A', elr_type
FROM leave_accruals WHERE @w_update = 'Y';
SELECT elr_emp_no, em_name, elr_type, elr_hours, elr_amount, elr_bal_lv FROM leave_accruals ORDER BY elr_emp_no;
