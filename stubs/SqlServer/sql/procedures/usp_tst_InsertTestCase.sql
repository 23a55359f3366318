-- Stand-in for the database procedure: adds a test case to module p_module_id (which must exist: error 50000 if
-- not); the return value is its new id.
-- @p_case_name varchar
-- @p_case_desc varchar
-- @p_case_manager varchar
-- @p_case_program varchar
-- @p_case_order int
-- @p_case_type varchar
-- @p_module_id int
SELECT 'Test module ' || @p_module_id || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM test_modules WHERE module_id = @p_module_id);
INSERT INTO test_cases (case_name, case_desc, case_manager, case_program, case_order, case_type, module_id)
VALUES (@p_case_name, @p_case_desc, @p_case_manager, @p_case_program, @p_case_order, @p_case_type, @p_module_id);
SELECT last_insert_rowid() AS "@return";
