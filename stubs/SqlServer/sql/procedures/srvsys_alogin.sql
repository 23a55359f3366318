-- Stand-in for the database procedure: the login of w_userid: one row while the resource exists (with w_password_check 'Y' only when w_password is its
-- stored password): w_error_severity 9 once its password has expired, else 0; w_modules the licensed modules
-- (par_details7 of parameter 00/ORG). No row for an unknown user. While parameter 00/LOCK exists (logins disabled by
-- SecurityManager.DisableAllLogins) every login fails.
-- @w_userid varchar
-- @w_password varchar
-- @w_password_check varchar
-- @w_computer_name varchar
-- @w_user_name varchar
-- @w_domain varchar
-- @w_version varchar
-- @w_login_system varchar
SELECT 'Logins have been disabled by the system administrator.' AS "@error"
WHERE EXISTS (SELECT 1 FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'LOCK');
SELECT CASE WHEN re_password_expiry < strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime') THEN 9 ELSE 0 END AS w_error_severity,
       (SELECT par_details7 FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'ORG') AS w_modules
FROM Resources
WHERE re_res_no = @w_userid AND (@w_password_check <> 'Y' OR re_password = @w_password);
