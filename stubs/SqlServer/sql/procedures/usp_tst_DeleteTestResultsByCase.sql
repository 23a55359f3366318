-- Stand-in for the database procedure: deletes the results of test case p_case_id.
-- @p_case_id int
DELETE FROM test_results WHERE case_id = @p_case_id;
