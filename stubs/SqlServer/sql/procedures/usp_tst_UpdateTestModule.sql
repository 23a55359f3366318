-- Stand-in for the database procedure: changes the name and description of test module p_module_id.
-- @p_module_id int
-- @p_module_name varchar
-- @p_module_desc varchar
UPDATE test_modules SET module_name = @p_module_name, module_desc = @p_module_desc WHERE module_id = @p_module_id;
