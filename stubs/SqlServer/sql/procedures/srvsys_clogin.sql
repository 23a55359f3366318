-- Stand-in for the database procedure: a client's web login (SecurityManager.WebLogin): fails unless w_entity_no is a resource whose stored password
-- (re_password) is w_password; else records the login in LoginHistory as system WEB (which srvupd_alogout ends).
-- @w_entity_no varchar
-- @w_password varchar
-- @w_computer_name varchar
-- @w_domain varchar
-- @w_version varchar
SELECT 'Internal USERID /password is incorrect' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @w_entity_no AND re_password = @w_password);
INSERT INTO LoginHistory (lh_userid, lh_computer_name, lh_domain, lh_version, lh_login_system, lh_date)
VALUES (@w_entity_no, @w_computer_name, @w_domain, @w_version, 'WEB', strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'));
