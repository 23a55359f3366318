-- Stand-in for the database procedure: the requests whose status is from p_status_from to p_status_to, with
-- their lookups, newest first.
-- @p_status_from int
-- @p_status_to int
SELECT * FROM Request_Fault_Search WHERE rf_status BETWEEN @p_status_from AND @p_status_to ORDER BY rf_request_no DESC;
