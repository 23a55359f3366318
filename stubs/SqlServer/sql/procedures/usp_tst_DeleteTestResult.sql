-- Stand-in for the database procedure: deletes test result p_result_id.
-- @p_result_id int
DELETE FROM test_results WHERE result_id = @p_result_id;
