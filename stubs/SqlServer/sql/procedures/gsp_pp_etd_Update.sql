-- Stand-in for the database procedure: adds one line to pay p_etd_pay_no of bank p_etd_bank: a pay item (p_etd_pay_code
-- 'H') or allowance ('A') of p_etd_units at p_etd_rate, or of the amount p_etd_gross alone; p_etd_lv_from and
-- p_etd_lv_to date leave paid. The pay must exist (error 50000 if not). The callers change a line by deleting it and
-- adding it again.
-- @p_action varchar
-- @p_etd_act_date datetime
-- @p_etd_act_usr varchar
-- @p_etd_bank varchar
-- @p_etd_gl_acct varchar
-- @p_etd_gross decimal
-- @p_etd_id int
-- @p_etd_lv_from datetime
-- @p_etd_lv_to datetime
-- @p_etd_pay_code varchar
-- @p_etd_pay_no int
-- @p_etd_rate decimal
-- @p_etd_remarks varchar
-- @p_etd_tax_flag varchar
-- @p_etd_units decimal
SELECT 'Pay ' || ifnull(@p_etd_pay_no, '') || ' of bank ' || ifnull(@p_etd_bank, '') || ' was not found.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_bank = @p_etd_bank AND ehp_pay_no = @p_etd_pay_no);
INSERT INTO Earn_Tran_Det (etd_act_date, etd_act_usr, etd_bank, etd_gl_acct, etd_gross, etd_lv_from, etd_lv_to, etd_pay_code, etd_pay_no, etd_rate,
  etd_remarks, etd_tax_flag, etd_units)
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @p_etd_act_usr, @p_etd_bank, @p_etd_gl_acct, @p_etd_gross, @p_etd_lv_from,
  @p_etd_lv_to, @p_etd_pay_code, @p_etd_pay_no, @p_etd_rate, @p_etd_remarks, @p_etd_tax_flag, @p_etd_units
WHERE @p_action = 'Add';
