-- Stand-in for the database procedure: prepares the base settings of user w_login_user's session; there are none
-- to prepare here beyond checking the user (error 50000 for an unknown user).
-- @w_login_user varchar
SELECT 'User ' || @w_login_user || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @w_login_user);
