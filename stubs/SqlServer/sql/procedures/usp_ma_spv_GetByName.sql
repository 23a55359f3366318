-- Stand-in for the database procedure: the variable p_spv_variable of search provider p_spv_provider.
-- @p_spv_provider varchar
-- @p_spv_variable varchar
SELECT * FROM SearchProviderVariables WHERE spv_provider = @p_spv_provider AND spv_variable = @p_spv_variable;
