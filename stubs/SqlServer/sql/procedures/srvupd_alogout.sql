-- Stand-in for the database procedure: logs user w_login_user out of login system w_login_system (ends its open
-- LoginHistory rows of that system). w_session_max, the session's record limit, is taken and not needed here.
-- @w_login_user varchar
-- @w_session_max int
-- @w_login_system varchar
UPDATE LoginHistory SET lh_logout_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE lh_userid = @w_login_user AND lh_login_system = @w_login_system AND lh_logout_date IS NULL;
