-- Stand-in for the database procedure: includes a trust transfer (w_id, a trust transaction) in tomorrow's trust
-- balance (w_action 'INCLUDE', mt_flag 'I') or takes it out again (any other action).
-- @w_action varchar
-- @w_id int
-- @w_nar varchar
-- @w_date datetime
-- @w_login_user varchar
SELECT 'Trust transaction ' || @w_id || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Trust_History WHERE mt_ID = @w_id);
UPDATE Trust_History SET mt_flag = CASE WHEN upper(@w_action) = 'INCLUDE' THEN 'I' ELSE '' END, mt_act_user = @w_login_user,
  mt_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE mt_ID = @w_id;
