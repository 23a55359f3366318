-- Stand-in for the database procedure: saves a bank reconciliation adjustment: 'Add' inserts it for a bank (error 50000
-- for an unknown bank), 'Update' changes it if its action date is still the one read.
-- @p_action varchar
-- @p_bra_act_date varchar
-- @p_bra_act_user varchar
-- @p_bra_amount decimal
-- @p_bra_bank_no varchar
-- @p_bra_date varchar
-- @p_bra_detail varchar
-- @p_bra_id int
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Bank ' || ifnull(@p_bra_bank_no, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Bank WHERE bk_bank = @p_bra_bank_no);
SELECT 'The adjustment was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Update' AND NOT EXISTS (SELECT 1 FROM Bank_Rec_Adjustments WHERE bra_id = @p_bra_id AND bra_act_date = @p_bra_act_date);
INSERT INTO Bank_Rec_Adjustments (bra_act_date, bra_act_user, bra_amount, bra_bank_no, bra_date, bra_detail)
SELECT @now, @p_bra_act_user, @p_bra_amount, @p_bra_bank_no, @p_bra_date, @p_bra_detail WHERE @p_action = 'Add';
UPDATE Bank_Rec_Adjustments SET bra_amount = @p_bra_amount, bra_bank_no = @p_bra_bank_no, bra_date = @p_bra_date, bra_detail = @p_bra_detail,
  bra_act_date = @now, bra_act_user = @p_bra_act_user
WHERE @p_action = 'Update' AND bra_id = @p_bra_id;
