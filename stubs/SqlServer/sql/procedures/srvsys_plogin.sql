-- Stand-in for the database procedure: the payroll password, kept in par_details_1 of parameter 00/PAYROLL. p_action
-- 'get' returns it (one row, column Password; '' while none is set), 'set' stores p_password as the new one.
-- p_userid is the user asking.
-- @p_action varchar
-- @p_userid varchar
-- @p_password varchar
INSERT OR IGNORE INTO Parameters (Par_Type, Par_Code, Par_Descript, par_act_usr)
SELECT '00', 'PAYROLL', 'Payroll password', @p_userid WHERE lower(@p_action) = 'set';
UPDATE Parameters SET par_details_1 = @p_password, par_act_usr = @p_userid,
  par_act_date = strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0'
WHERE Par_Type = '00' AND Par_Code = 'PAYROLL' AND lower(@p_action) = 'set';
SELECT ifnull((SELECT par_details_1 FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'PAYROLL'), '') AS Password
WHERE lower(@p_action) = 'get';
