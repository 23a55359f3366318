-- Stand-in for the database procedure: deletes test case p_case_id with its parameters and results.
-- @p_case_id int
DELETE FROM test_results WHERE case_id = @p_case_id;
DELETE FROM test_parameters WHERE case_id = @p_case_id;
DELETE FROM test_cases WHERE case_id = @p_case_id;
