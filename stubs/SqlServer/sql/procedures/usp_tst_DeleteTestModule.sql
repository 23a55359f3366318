-- Stand-in for the database procedure: deletes test module p_module_id with its cases, their parameters and results.
-- @p_module_id int
DELETE FROM test_results WHERE case_id IN (SELECT case_id FROM test_cases WHERE module_id = @p_module_id);
DELETE FROM test_parameters WHERE case_id IN (SELECT case_id FROM test_cases WHERE module_id = @p_module_id);
DELETE FROM test_cases WHERE module_id = @p_module_id;
DELETE FROM test_modules WHERE module_id = @p_module_id;
