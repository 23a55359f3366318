-- Stand-in for the database procedure: every test module, by name.
SELECT * FROM test_modules ORDER BY module_name, module_id;
