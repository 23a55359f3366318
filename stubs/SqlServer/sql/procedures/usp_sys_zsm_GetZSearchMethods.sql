-- Stand-in for the database procedure: the outside search methods, by package and name: p_zsm_ID the one
-- method (0 for all), p_zsm_code a package's methods ('' for all). p_provider does not narrow them (the callers
-- pass the provider's code or its user name).
-- @p_provider varchar
-- @p_zsm_ID int = 0
-- @p_zsm_code varchar = ''
SELECT * FROM ZSearch_Methods
WHERE (COALESCE(@p_zsm_ID, 0) = 0 OR zsm_ID = @p_zsm_ID) AND (COALESCE(@p_zsm_code, '') = '' OR zsm_code = @p_zsm_code)
ORDER BY zsm_code, zsm_name;
