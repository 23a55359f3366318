-- Stand-in for the database procedure: adds one deduction (code p_etdd_code, amount p_etdd_amt; p_etdd_tax_flag 'Y'
-- taken before tax) to pay p_etdd_pay_no of bank p_etdd_bank_no, which must exist (error 50000 if not).
-- @p_action varchar
-- @p_etdd_act_date datetime
-- @p_etdd_act_user varchar
-- @p_etdd_amt decimal
-- @p_etdd_bank_no varchar
-- @p_etdd_code varchar
-- @p_etdd_id int
-- @p_etdd_pay_no int
-- @p_etdd_ref_no varchar
-- @p_etdd_remarks varchar
-- @p_etdd_tax_flag varchar
SELECT 'Pay ' || ifnull(@p_etdd_pay_no, '') || ' of bank ' || ifnull(@p_etdd_bank_no, '') || ' was not found.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Earn_Hist WHERE ehp_bank = @p_etdd_bank_no AND ehp_pay_no = @p_etdd_pay_no);
INSERT INTO Earn_Tran_Ded (etdd_act_date, etdd_act_user, etdd_amt, etdd_bank_no, etdd_code, etdd_pay_no, etdd_ref_no, etdd_remarks, etdd_tax_flag)
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @p_etdd_act_user, @p_etdd_amt, @p_etdd_bank_no, @p_etdd_code, @p_etdd_pay_no,
  @p_etdd_ref_no, @p_etdd_remarks, @p_etdd_tax_flag
WHERE @p_action = 'Add';
