-- Stand-in for the database procedure: saves a parameter of test case p_case_id: p_action 'Add' adds it, 'Modify'
-- changes parameter p_parameter_id.
-- @p_action varchar
-- @p_parameter_id int
-- @p_parameter_name varchar
-- @p_parameter_type varchar
-- @p_parameter_value varchar
-- @p_case_id int
INSERT INTO test_parameters (parameter_name, parameter_type, parameter_value, case_id)
SELECT @p_parameter_name, @p_parameter_type, @p_parameter_value, @p_case_id WHERE @p_action = 'Add';
UPDATE test_parameters SET parameter_name = @p_parameter_name, parameter_type = @p_parameter_type,
  parameter_value = @p_parameter_value, case_id = @p_case_id
WHERE @p_action = 'Modify' AND parameter_id = @p_parameter_id;
