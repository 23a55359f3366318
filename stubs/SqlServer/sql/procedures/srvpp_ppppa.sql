-- Stand-in for the database procedure: the pay advices of the pays dated w_due_date of the employees numbered w_from to
-- w_to (empty ends are open) (FormsDataSet.FormData): paid by cheque (method 'C') when w_option is 'Y', otherwise
-- the others; w_pay_status 'U' only the pays calculated for good (ehp_proc 'Y'), 'A' all. One row per line of each pay
-- (pay items 'H', allowances 'A', deductions 'D'), with the employee, the pay's totals and the payroll year's gross and
-- tax to date.
-- @w_due_date datetime
-- @w_option varchar
-- @w_from varchar
-- @w_to varchar
-- @w_pay_status varchar
SELECT h.ehp_emp_no, trim(ifnull(e.em_ch_name, '') || ' ' || ifnull(e.em_surname, '')) AS em_name, e.em_add1, e.em_add2, e.em_add3, e.em_state,
  e.em_post_code, h.ehp_bank, h.ehp_pay_no, h.ehp_date, h.ehp_date_from, h.ehp_date_to, h.ehp_method, h.ehp_chq_no, h.ehp_gross, h.ehp_tax,
  h.ehp_ded, h.ehp_nett, l.item_type, l.item_code, l.item_remarks, l.item_units, l.item_rate, l.item_amount,
  (SELECT sum(y.ehp_gross) FROM Earn_Hist y WHERE y.ehp_emp_no = h.ehp_emp_no AND y.ehp_ybd = h.ehp_ybd AND y.ehp_date <= h.ehp_date) AS ytd_gross,
  (SELECT sum(y.ehp_tax) FROM Earn_Hist y WHERE y.ehp_emp_no = h.ehp_emp_no AND y.ehp_ybd = h.ehp_ybd AND y.ehp_date <= h.ehp_date) AS ytd_tax
FROM Earn_Hist h JOIN Employee e ON e.em_emp_no = h.ehp_emp_no
JOIN (SELECT etd_bank AS bank, etd_pay_no AS pay_no, etd_pay_code AS item_type, etd_gl_acct AS item_code, etd_remarks AS item_remarks,
    etd_units AS item_units, etd_rate AS item_rate, etd_gross AS item_amount FROM Earn_Tran_Det
  UNION ALL
  SELECT etdd_bank_no, etdd_pay_no, 'D', etdd_code, etdd_remarks, 0, 0, etdd_amt FROM Earn_Tran_Ded) l ON l.bank = h.ehp_bank AND l.pay_no = h.ehp_pay_no
WHERE h.ehp_date = @w_due_date AND (ifnull(@w_from, '') = '' OR h.ehp_emp_no >= @w_from) AND (ifnull(@w_to, '') = '' OR h.ehp_emp_no <= @w_to)
  AND ((@w_option = 'Y' AND h.ehp_method = 'C') OR (ifnull(@w_option, 'N') <> 'Y' AND ifnull(h.ehp_method, '') <> 'C'))
  AND (@w_pay_status <> 'U' OR h.ehp_proc = 'Y')
ORDER BY h.ehp_emp_no, h.ehp_bank, h.ehp_pay_no, CASE l.item_type WHEN 'H' THEN 1 WHEN 'A' THEN 2 ELSE 3 END, l.item_code;
