-- Stand-in for the database procedure: the parameters of test case p_case_id.
-- @p_case_id int
SELECT * FROM test_parameters WHERE case_id = @p_case_id ORDER BY parameter_id;
