-- Stand-in for the database procedure: sets the failed-login count of resource p_re_res_no and the time of the last failed attempt.
-- @p_re_res_no varchar
-- @p_re_login_attempt int
-- @p_re_login_attempt_time datetime
UPDATE Resources SET re_login_attempt = @p_re_login_attempt, re_login_attempt_time = @p_re_login_attempt_time
WHERE re_res_no = @p_re_res_no;
