-- Stand-in for the database procedure: the mobile web login of w_user_id with the password hash w_password (error
-- 50000 unless it is the resource's stored one): its security class (fn_GetSecurityClass) in w_sec_class and the
-- next cost journal number (application CJ, counted in sys_NextNumbers) for its entries in w_jrnl_no.
-- @w_user_id varchar
-- @w_password varchar
-- @w_computer_name varchar
-- @w_domain varchar
-- @w_version varchar
-- @w_sec_class varchar OUTPUT
-- @w_jrnl_no varchar OUTPUT
SELECT 'Internal USERID /password is incorrect' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @w_user_id AND re_password = @w_password);
SELECT dbo.fn_GetSecurityClass(@w_user_id) AS "@w_sec_class";
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('CJ', 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'CJ';
SELECT 'CJ' || nn_last AS "@w_jrnl_no" FROM sys_NextNumbers WHERE nn_application = 'CJ';
