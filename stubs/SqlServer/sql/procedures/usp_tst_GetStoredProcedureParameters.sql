-- Stand-in for the database procedure: the parameters of stored procedure p_stored_procedure_name, in order, with
-- their direction (IN, or INOUT for output parameters).
-- @p_stored_procedure_name varchar
SELECT parameter_name, ordinal_position, parameter_mode FROM temp.information_schema_parameters
WHERE specific_name = @p_stored_procedure_name ORDER BY ordinal_position;
