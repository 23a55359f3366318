-- Stand-in for the database procedure: the timesheet (pay) p_ehp_pay_no of bank p_ehp_bank, or with pay number 0 the
-- bank's timesheets, latest first (EmployeeEarningsDataSet.EarningsHistory); p_max_records 0 gives all.
-- @p_ehp_bank varchar
-- @p_ehp_pay_no int
-- @p_max_records int
SELECT ehp_id, ehp_act_date, ehp_audit_no, ehp_bank, ehp_chq_no, ehp_chq_no1, ehp_chq_no2, ehp_chq_no3, ehp_chq_no4, ehp_date,
  ehp_date_from, ehp_date_to, ehp_ded, ehp_emp_no, ehp_etp, ehp_gross, ehp_method, ehp_nett, ehp_ord_pay, ehp_ot_pay, ehp_oth_pay, ehp_pay_no,
  ehp_proc, ehp_tax, ehp_tax_flag, ehp_weeks, ehp_ybd
FROM Earn_Hist WHERE ehp_bank = @p_ehp_bank AND (ehp_pay_no = @p_ehp_pay_no OR ifnull(@p_ehp_pay_no, 0) = 0)
ORDER BY ehp_pay_no DESC LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
