-- Stand-in for the database procedure: deletes the results of the cases of test module p_module_id.
-- @p_module_id int
DELETE FROM test_results WHERE case_id IN (SELECT case_id FROM test_cases WHERE module_id = @p_module_id);
