-- Stand-in for the database procedure: the pays of employee p_ehp_emp_no dated p_ehp_date or later, latest first
-- (EmployeeEarningsDataSet.EarningsHistory).
-- @p_ehp_emp_no varchar
-- @p_ehp_date datetime
SELECT ehp_id, ehp_act_date, ehp_audit_no, ehp_bank, ehp_chq_no, ehp_chq_no1, ehp_chq_no2, ehp_chq_no3, ehp_chq_no4, ehp_date,
  ehp_date_from, ehp_date_to, ehp_ded, ehp_emp_no, ehp_etp, ehp_gross, ehp_method, ehp_nett, ehp_ord_pay, ehp_ot_pay, ehp_oth_pay, ehp_pay_no,
  ehp_proc, ehp_tax, ehp_tax_flag, ehp_weeks, ehp_ybd
FROM Earn_Hist WHERE ehp_emp_no = @p_ehp_emp_no AND ehp_date >= @p_ehp_date ORDER BY ehp_date DESC, ehp_pay_no DESC;
