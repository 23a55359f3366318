-- Stand-in for the database procedure: the requests assigned to p_user, with their lookups, newest first;
-- p_include_completed 0 leaves out complete ones (status 80 and over), p_include_read 0 those the user has read
-- (rf_user_read_flag other than 'U').
-- @p_user varchar
-- @p_include_completed bit
-- @p_include_read bit
SELECT * FROM Request_Fault_Search
WHERE rf_assigned_to = @p_user AND (@p_include_completed = 1 OR rf_status < 80) AND (@p_include_read = 1 OR rf_user_read_flag = 'U')
ORDER BY rf_request_no DESC;
