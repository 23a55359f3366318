-- Stand-in for the database procedure: the test case of id p_case_id.
-- @p_case_id int
SELECT * FROM test_cases WHERE case_id = @p_case_id;
