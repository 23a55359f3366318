-- Stand-in for the database procedure: the results of test case p_case_id, newest first.
-- @p_case_id int
SELECT * FROM test_results WHERE case_id = @p_case_id ORDER BY result_start_time DESC, result_id DESC;
