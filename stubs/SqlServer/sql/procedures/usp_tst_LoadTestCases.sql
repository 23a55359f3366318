-- Stand-in for the database procedure: the test cases of module p_module_id, in order.
-- @p_module_id int
SELECT * FROM test_cases WHERE module_id = @p_module_id ORDER BY case_order, case_id;
