-- Stand-in for the database procedure: the stored procedures and functions of the database that take parameters
-- (from its parameter catalogue), by name.
SELECT DISTINCT specific_name AS procedure_name FROM temp.information_schema_parameters ORDER BY specific_name;
