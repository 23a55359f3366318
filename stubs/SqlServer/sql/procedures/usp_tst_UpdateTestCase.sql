-- Stand-in for the database procedure: changes test case p_case_id.
-- @p_case_id int
-- @p_case_name varchar
-- @p_case_desc varchar
-- @p_case_manager varchar
-- @p_case_program varchar
-- @p_case_order int
-- @p_case_type varchar
-- @p_module_id int
UPDATE test_cases SET case_name = @p_case_name, case_desc = @p_case_desc, case_manager = @p_case_manager,
  case_program = @p_case_program, case_order = @p_case_order, case_type = @p_case_type, module_id = @p_module_id
WHERE case_id = @p_case_id;
