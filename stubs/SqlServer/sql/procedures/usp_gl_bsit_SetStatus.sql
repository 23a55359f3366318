-- Stand-in for the database procedure: sets a bank statement item's flag (status); error 50000 for an unknown item.
-- @p_bsit_id int
-- @p_bsit_flag varchar
-- @p_act_user varchar
SELECT 'Bank statement item ' || ifnull(@p_bsit_id, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM GL_Bank_Statement_Item WHERE bsit_id = @p_bsit_id);
UPDATE GL_Bank_Statement_Item SET bsit_flag = @p_bsit_flag, bsit_act_user = @p_act_user,
  bsit_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE bsit_id = @p_bsit_id;
