-- Stand-in for the database procedure: records a successful login in LoginHistory, at the current time.
-- @p_userid varchar
-- @p_computer_name varchar
-- @p_win_user_name varchar
-- @p_domain varchar
-- @p_version varchar
-- @p_login_system varchar
INSERT INTO LoginHistory (lh_userid, lh_computer_name, lh_win_user_name, lh_domain, lh_version, lh_login_system, lh_date)
VALUES (@p_userid, @p_computer_name, @p_win_user_name, @p_domain, @p_version, @p_login_system,
        strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime'));
