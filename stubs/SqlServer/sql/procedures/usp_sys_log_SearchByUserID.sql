-- Stand-in for the database procedure: the logins (LoginHistory) of user p_log_userid from the day of p_log_date on,
-- newest first, at most p_max_records of them.
-- @p_log_userid varchar
-- @p_log_date datetime
-- @p_max_records int
SELECT * FROM LoginHistory WHERE lh_userid = @p_log_userid AND lh_date >= date(@p_log_date)
ORDER BY lh_date DESC, lh_id DESC LIMIT @p_max_records;
