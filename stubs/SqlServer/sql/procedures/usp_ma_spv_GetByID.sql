-- Stand-in for the database procedure: the search provider variable with id p_spv_id.
-- @p_spv_id int
SELECT * FROM SearchProviderVariables WHERE spv_id = @p_spv_id;
