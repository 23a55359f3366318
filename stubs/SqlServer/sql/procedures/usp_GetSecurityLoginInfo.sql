-- Stand-in for the database procedure: the login row (SecurityDataSet.Login) of user userId, as srvsys_alogin gives
-- it after a login, when select is 1 and the user exists: w_error_severity 9 once its password has expired, else 0,
-- and the licensed modules (par_details7 of parameter 00/ORG).
-- @userId varchar
-- @select int = 1
SELECT re_res_no AS w_user_id,
  CASE WHEN re_password_expiry < strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime') THEN 9 ELSE 0 END AS w_error_severity,
  (SELECT par_details7 FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'ORG') AS w_modules
FROM Resources WHERE re_res_no = @userId AND @select = 1;
