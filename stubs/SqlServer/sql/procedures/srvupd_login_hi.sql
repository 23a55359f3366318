-- Stand-in for the database procedure: ends logins. w_action 'Disable' ends the login (LoginHistory row) w_ID;
-- 'DisableAll' ends every open login and locks out new ones with parameter 00/LOCK (removed again by
-- SecurityManager.AllowLogins). An ended login gets its logout time in lh_logout_date.
-- @w_action varchar
-- @w_ID int
-- @w_login_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
UPDATE LoginHistory SET lh_logout_date = @now
WHERE lh_logout_date IS NULL AND ((@w_action = 'Disable' AND lh_id = @w_ID) OR @w_action = 'DisableAll');
INSERT OR IGNORE INTO Parameters (Par_Type, Par_Code, Par_Descript, par_act_date, par_act_usr)
SELECT '00', 'LOCK', 'Logins disabled', @now, @w_login_user WHERE @w_action = 'DisableAll';
