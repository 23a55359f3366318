-- Stand-in for the database procedure: saves a bank statement item: 'Add' inserts it on statement p_bsit_head_id (error
-- 50000 for an unknown statement), 'Update' changes it if its action date is still the one read.
-- @p_action varchar
-- @p_bsit_act_date varchar
-- @p_bsit_act_user varchar
-- @p_bsit_amount decimal
-- @p_bsit_description varchar
-- @p_bsit_flag varchar
-- @p_bsit_head_id int
-- @p_bsit_id int
-- @p_bsit_rec_by varchar
-- @p_bsit_rec_date varchar
-- @p_bsit_transaction_date varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Bank statement ' || ifnull(@p_bsit_head_id, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM GL_Bank_Statement_Head WHERE bshd_id = @p_bsit_head_id);
SELECT 'The bank statement item was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Update' AND NOT EXISTS (SELECT 1 FROM GL_Bank_Statement_Item WHERE bsit_id = @p_bsit_id AND bsit_act_date = @p_bsit_act_date);
INSERT INTO GL_Bank_Statement_Item (bsit_act_date, bsit_act_user, bsit_amount, bsit_description, bsit_flag, bsit_head_id, bsit_rec_by,
  bsit_rec_date, bsit_transaction_date)
SELECT @now, @p_bsit_act_user, @p_bsit_amount, @p_bsit_description, @p_bsit_flag, @p_bsit_head_id, @p_bsit_rec_by, @p_bsit_rec_date,
  @p_bsit_transaction_date
WHERE @p_action = 'Add';
UPDATE GL_Bank_Statement_Item SET bsit_amount = @p_bsit_amount, bsit_description = @p_bsit_description, bsit_flag = @p_bsit_flag,
  bsit_head_id = @p_bsit_head_id, bsit_rec_by = @p_bsit_rec_by, bsit_rec_date = @p_bsit_rec_date,
  bsit_transaction_date = @p_bsit_transaction_date, bsit_act_date = @now, bsit_act_user = @p_bsit_act_user
WHERE @p_action = 'Update' AND bsit_id = @p_bsit_id;
