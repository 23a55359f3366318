-- Stand-in for the database procedure: the superannuation contributions to send to the funds
-- (SuperRegDataSet.SuperDataExport): one row per employee numbered p_employee_from to p_employee_to (empty ends are
-- open) and contribution type, of the register entries dated p_date_from to p_date_to, with what a fund needs of the
-- employee (name, tax file number, birth date, sex, address, fund and member numbers, employment dates) and the
-- period's ordinary pay and contributions.
-- @p_employee_from varchar
-- @p_employee_to varchar
-- @p_date_from datetime
-- @p_date_to datetime
SELECT e.em_emp_no, e.em_surname, e.em_ch_name, e.em_tax_no, e.em_birth_da, e.em_sex, e.em_add1, e.em_add2, e.em_add3, e.em_state,
  e.em_post_code, e.em_email_address, e.em_fund_no, e.em_super_no, e.em_hire_da, e.em_term_da, s.es_type,
  @p_date_from AS period_from, @p_date_to AS period_to,
  sum(ifnull(s.es_ord_pay, 0)) AS es_ord_pay, sum(ifnull(s.es_amount, 0)) AS es_amount, count(*) AS es_entries
FROM Super_Reg s JOIN Employee e ON e.em_emp_no = s.es_emp_no
WHERE (ifnull(@p_employee_from, '') = '' OR s.es_emp_no >= @p_employee_from) AND (ifnull(@p_employee_to, '') = '' OR s.es_emp_no <= @p_employee_to)
  AND s.es_date >= @p_date_from AND s.es_date <= @p_date_to
GROUP BY e.em_emp_no, s.es_type
ORDER BY e.em_emp_no, s.es_type;
