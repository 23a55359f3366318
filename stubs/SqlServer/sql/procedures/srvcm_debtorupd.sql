-- Stand-in for the database procedure: leaves a debtors ledger transaction (w_id) off statements (w_action 'EXCLUDE')
-- or puts it back (any other action), adding w_nar to its narrative when given.
-- @w_action varchar
-- @w_id int
-- @w_nar varchar
-- @w_date datetime
-- @w_login_user varchar
SELECT 'Debtors transaction ' || @w_id || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Bill_History WHERE mb_ID = @w_id);
UPDATE Bill_History SET mb_flag = CASE WHEN upper(@w_action) = 'EXCLUDE' THEN 'X' ELSE '' END,
  mb_nar = CASE WHEN ifnull(@w_nar, '') = '' THEN mb_nar ELSE trim(ifnull(mb_nar, '') || ' ' || @w_nar) END,
  mb_act_user = @w_login_user, mb_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE mb_ID = @w_id;
