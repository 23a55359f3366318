-- Stand-in for the database procedure: the results of the cases of test module p_module_id, newest first.
-- @p_module_id int
SELECT r.* FROM test_results r JOIN test_cases c ON c.case_id = r.case_id WHERE c.module_id = @p_module_id
ORDER BY r.result_start_time DESC, r.result_id DESC;
