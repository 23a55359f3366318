-- Stand-in for the database procedure: an investment transaction (w_id): w_action 'EXCLUDE' leaves it off statements
-- (cmih_flag 'X'), 'INCLUDE' puts it back, any other action gives it the narrative w_nar (when given) and date w_date.
-- @w_action varchar
-- @w_id int
-- @w_nar varchar
-- @w_date datetime
-- @w_login_user varchar
SELECT 'Investment transaction ' || @w_id || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Investment_History WHERE cmih_ID = @w_id);
UPDATE Investment_History SET
  cmih_flag = CASE upper(@w_action) WHEN 'EXCLUDE' THEN 'X' WHEN 'INCLUDE' THEN '' ELSE cmih_flag END,
  cmih_details = CASE WHEN upper(@w_action) NOT IN ('EXCLUDE', 'INCLUDE') AND ifnull(@w_nar, '') <> '' THEN @w_nar ELSE cmih_details END,
  cmih_date = CASE WHEN upper(@w_action) NOT IN ('EXCLUDE', 'INCLUDE') THEN @w_date ELSE cmih_date END,
  cmih_act_usr = @w_login_user, cmih_act_dat = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE cmih_ID = @w_id;
