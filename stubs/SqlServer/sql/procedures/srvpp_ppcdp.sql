-- Stand-in for the database procedure: the employee history report (FormsDataSet.FormData): the entries of the
-- employees numbered w_emp_nof to w_emp_not (empty ends are open) whose type starts with w_type (empty gives all),
-- dated w_datef to w_datet, by employee and date, with the employee's name.
-- @w_emp_nof varchar
-- @w_emp_not varchar
-- @w_type varchar
-- @w_datef datetime
-- @w_datet datetime
SELECT h.eh_emp_no, trim(ifnull(e.em_ch_name, '') || ' ' || ifnull(e.em_surname, '')) AS em_name, h.eh_type, h.eh_code, h.eh_date,
  h.eh_units, h.eh_provider, h.eh_nar
FROM EmployeeHistory h JOIN Employee e ON e.em_emp_no = h.eh_emp_no
WHERE (ifnull(@w_emp_nof, '') = '' OR h.eh_emp_no >= @w_emp_nof) AND (ifnull(@w_emp_not, '') = '' OR h.eh_emp_no <= @w_emp_not)
  AND h.eh_type LIKE ifnull(@w_type, '') || '%' AND h.eh_date >= @w_datef AND h.eh_date <= @w_datet
ORDER BY h.eh_emp_no, h.eh_date, h.eh_ID;
