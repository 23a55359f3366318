-- Stand-in for the database procedure: a login from the members site (SecurityManager.MembersSiteLogin). With p_key, the resource whose
-- authorisation key (re_members_key) it is; else resource p_login whose stored password (re_password) is p_password. One row: the user,
-- its name, email and phone, its requests changed since it read them (rf_client_read_flag 'U') and all its requests, its authorisation
-- key as the database holds it; no row when neither matches. The login is recorded in LoginHistory as system WEB.
-- @p_key varchar
-- @p_login varchar
-- @p_password varchar
-- @p_version varchar
-- @p_computer_name varchar
-- @p_domain varchar
INSERT INTO LoginHistory (lh_userid, lh_computer_name, lh_domain, lh_version, lh_login_system, lh_date)
SELECT re_res_no, @p_computer_name, @p_domain, @p_version, 'WEB', strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
FROM Resources
WHERE CASE WHEN COALESCE(@p_key, '') <> '' THEN re_members_key = @p_key ELSE re_res_no = @p_login AND re_password = @p_password END;
SELECT re_res_no, COALESCE(re_descript, ''), COALESCE(re_email_address, ''), COALESCE(re_phone_no, ''),
  (SELECT count(*) FROM Request_Fault WHERE upper(rf_client) = upper(re_res_no) AND rf_client_read_flag = 'U'),
  (SELECT count(*) FROM Request_Fault WHERE upper(rf_client) = upper(re_res_no)), COALESCE(re_members_key, '')
FROM Resources
WHERE CASE WHEN COALESCE(@p_key, '') <> '' THEN re_members_key = @p_key ELSE re_res_no = @p_login AND re_password = @p_password END;
