-- Stand-in for the database procedure: the variables of search provider p_spv_provider, by name.
-- @p_spv_provider varchar
SELECT * FROM SearchProviderVariables WHERE spv_provider = @p_spv_provider ORDER BY spv_variable;
