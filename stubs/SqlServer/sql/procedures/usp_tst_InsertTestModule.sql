-- Stand-in for the database procedure: adds a test module; the return value is its new id.
-- @p_module_name varchar
-- @p_module_desc varchar
INSERT INTO test_modules (module_name, module_desc) VALUES (@p_module_name, @p_module_desc);
SELECT last_insert_rowid() AS "@return";
