-- Stand-in for the database procedure: back pay after a rise in pay rate. For employee p_emp_no (empty: every employee
-- with pays in bank p_bank), each pay item ('H') of the bank's pays calculated for good since p_date_from (null: the
-- employee's salary effective date, em_sal_eff_date) that was paid below the new rate (p_rate, or the employee's rate
-- em_rate when it is 0) earns its units at the difference. Returns those lines (employee, name, pay, date, units,
-- old and new rate, back pay); p_option 'U' also raises, as p_login_user, one new timesheet a employee in the bank (its
-- next numbers, dated today) with the back pay as one pay item, and returns them as a second result; 'Y' only lists.
-- An unknown employee fails (error 50000).
-- @p_login_user varchar
-- @p_option varchar
-- @p_bank varchar
-- @p_emp_no varchar
-- @p_rate decimal
-- @p_date_from datetime
SELECT 'Employee ' || @p_emp_no || ' was not found.' AS "@error"
WHERE ifnull(@p_emp_no, '') <> '' AND NOT EXISTS (SELECT 1 FROM Employee WHERE em_emp_no = @p_emp_no);
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", date('now', 'localtime') || ' 00:00:00.000' AS "@today";
CREATE TEMP TABLE IF NOT EXISTS back_pay_lines (emp_no varchar, em_name varchar, ehp_pay_no int, ehp_date datetime, etd_units decimal,
  old_rate decimal, new_rate decimal, back_pay decimal, date_from datetime);
DELETE FROM back_pay_lines;
INSERT INTO back_pay_lines
SELECT e.em_emp_no, trim(ifnull(e.em_ch_name, '') || ' ' || ifnull(e.em_surname, '')), h.ehp_pay_no, h.ehp_date, d.etd_units, d.etd_rate,
  CASE WHEN ifnull(@p_rate, 0) > 0 THEN @p_rate ELSE e.em_rate END,
  round(d.etd_units * ((CASE WHEN ifnull(@p_rate, 0) > 0 THEN @p_rate ELSE e.em_rate END) - d.etd_rate), 2),
  ifnull(@p_date_from, e.em_sal_eff_date)
FROM Employee e
JOIN Earn_Hist h ON h.ehp_emp_no = e.em_emp_no AND h.ehp_bank = @p_bank AND h.ehp_proc = 'Y'
JOIN Earn_Tran_Det d ON d.etd_bank = h.ehp_bank AND d.etd_pay_no = h.ehp_pay_no AND d.etd_pay_code = 'H'
WHERE (ifnull(@p_emp_no, '') = '' OR e.em_emp_no = @p_emp_no) AND h.ehp_date >= ifnull(@p_date_from, e.em_sal_eff_date)
  AND d.etd_rate < (CASE WHEN ifnull(@p_rate, 0) > 0 THEN @p_rate ELSE e.em_rate END);
SELECT emp_no, em_name, ehp_pay_no, ehp_date, etd_units, old_rate, new_rate, back_pay FROM back_pay_lines ORDER BY emp_no, ehp_pay_no;
CREATE TEMP TABLE IF NOT EXISTS back_pays (emp_no varchar, ehp_pay_no int, back_pay decimal, new_rate decimal, date_from datetime);
DELETE FROM back_pays;
INSERT INTO back_pays
SELECT emp_no, ifnull((SELECT max(ehp_pay_no) FROM Earn_Hist WHERE ehp_bank = @p_bank), 0) + row_number() OVER (ORDER BY emp_no), sum(back_pay),
  max(new_rate), min(date_from)
FROM back_pay_lines WHERE @p_option = 'U' GROUP BY emp_no HAVING sum(back_pay) <> 0;
INSERT INTO Earn_Hist (ehp_act_date, ehp_act_usr, ehp_audit_no, ehp_bank, ehp_chq_no, ehp_chq_no1, ehp_chq_no2, ehp_chq_no3, ehp_chq_no4, ehp_date,
  ehp_ded, ehp_emp_no, ehp_etp, ehp_gross, ehp_method, ehp_nett, ehp_ord_pay, ehp_ot_pay, ehp_oth_pay, ehp_pay_no, ehp_proc, ehp_tax, ehp_tax_flag,
  ehp_weeks, ehp_ybd)
SELECT @now, @p_login_user, 0, @p_bank, 0, '', '', '', '', @today, 0, b.emp_no, 'N', 0, e.em_method, 0, 0, 0, 0, b.ehp_pay_no, 'N', 0, 'Y', 1,
  (SELECT Par_Date FROM Parameters WHERE Par_Type = 'PP' AND Par_Code = 'YB')
FROM back_pays b JOIN Employee e ON e.em_emp_no = b.emp_no;
INSERT INTO Earn_Tran_Det (etd_act_date, etd_act_usr, etd_bank, etd_gl_acct, etd_gross, etd_pay_code, etd_pay_no, etd_rate, etd_remarks,
  etd_tax_flag, etd_units)
SELECT @now, @p_login_user, @p_bank, e.em_gl_acct, b.back_pay, 'H', b.ehp_pay_no, 0,
  'Back pay from ' || strftime('%d/%m/%Y', b.date_from) || ' at ' || b.new_rate, 'Y', 0
FROM back_pays b JOIN Employee e ON e.em_emp_no = b.emp_no;
SELECT emp_no, @p_bank AS ehp_bank, ehp_pay_no, back_pay FROM back_pays WHERE @p_option = 'U' ORDER BY emp_no;
