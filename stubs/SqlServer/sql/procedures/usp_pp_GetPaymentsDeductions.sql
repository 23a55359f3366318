-- Stand-in for the database procedure: the lines of pay p_etd_pay_no of bank p_etd_bank as a pay advice lists them
-- (EmployeeEarningsDataSet.EarningsPayItems): pay items ('H'), allowances ('A') and deductions ('D'), each with its
-- code, description, units, rate and amount.
-- @p_etd_bank varchar
-- @p_etd_pay_no int
SELECT * FROM (SELECT etd_pay_code AS item_type, etd_gl_acct AS item_code, etd_remarks AS item_remarks, etd_units AS item_units, etd_rate AS item_rate,
  etd_gross AS item_amount
FROM Earn_Tran_Det WHERE etd_bank = @p_etd_bank AND etd_pay_no = @p_etd_pay_no
UNION ALL
SELECT 'D', etdd_code, etdd_remarks, 0, 0, etdd_amt FROM Earn_Tran_Ded WHERE etdd_bank_no = @p_etd_bank AND etdd_pay_no = @p_etd_pay_no)
ORDER BY CASE item_type WHEN 'H' THEN 1 WHEN 'A' THEN 2 ELSE 3 END, item_code;
