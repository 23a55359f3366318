-- Stand-in for the database procedure: the lines of pay code p_etd_pay_code ('H' pay items, 'A' allowances) of pay
-- p_etd_pay_no of bank p_etd_bank (EmployeeEarningsDataSet.EarningsPay and EarningsAllowances).
-- @p_etd_bank varchar
-- @p_etd_pay_no int
-- @p_etd_pay_code varchar
SELECT etd_id, etd_act_date, etd_act_usr, etd_bank, etd_gl_acct, etd_gross, etd_lv_from, etd_lv_to, etd_pay_code, etd_pay_no, etd_rate,
  etd_remarks, etd_tax_flag, etd_units
FROM Earn_Tran_Det WHERE etd_bank = @p_etd_bank AND etd_pay_no = @p_etd_pay_no AND etd_pay_code = @p_etd_pay_code ORDER BY etd_id;
