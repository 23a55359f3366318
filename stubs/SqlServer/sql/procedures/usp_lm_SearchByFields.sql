-- Stand-in for the database procedure: the field properties of one table (GeneralManager.SearchPropertiesByFields).
-- @p_table varchar
SELECT * FROM ZLM_Properties WHERE lm_table = @p_table ORDER BY lm_name;
