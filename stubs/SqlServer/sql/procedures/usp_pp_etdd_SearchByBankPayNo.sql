-- Stand-in for the database procedure: the deductions of pay p_etdd_pay_no of bank p_etdd_bank_no
-- (EmployeeEarningsDataSet.EarningsDeductions).
-- @p_etdd_bank_no varchar
-- @p_etdd_pay_no int
SELECT etdd_ID, etdd_act_date, etdd_act_user, etdd_amt, etdd_bank_no, etdd_code, etdd_pay_no, etdd_ref_no, etdd_remarks, etdd_tax_flag
FROM Earn_Tran_Ded WHERE etdd_bank_no = @p_etdd_bank_no AND etdd_pay_no = @p_etdd_pay_no ORDER BY etdd_ID;
