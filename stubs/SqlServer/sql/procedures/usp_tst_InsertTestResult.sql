-- Stand-in for the database procedure: records the result of a run of test case p_case_id.
-- @p_result_command varchar
-- @p_result_return_value varchar
-- @p_result_error_text varchar
-- @p_result_start_time datetime
-- @p_result_end_time datetime
-- @p_result_success_ind varchar
-- @p_case_id int
INSERT INTO test_results (result_command, result_return_value, result_error_text, result_start_time, result_end_time,
  result_success_ind, case_id)
VALUES (@p_result_command, @p_result_return_value, @p_result_error_text, @p_result_start_time, @p_result_end_time,
  @p_result_success_ind, @p_case_id);
