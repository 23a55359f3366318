-- Stand-in for the database procedure: the templates of group p_pre_group, by type, at most p_max_records (0
-- for all); p_pre_include_inactive 'N' leaves out those not active, p_include_brands 'Y' adds their variants.
-- @p_pre_group varchar
-- @p_pre_include_inactive varchar = 'Y'
-- @p_max_records int = 0
-- @p_include_brands varchar = 'N'
SELECT * FROM Precedent_Reg_Search
WHERE pre_group = @p_pre_group AND (@p_pre_include_inactive = 'Y' OR pre_active = 'Y') AND (w_isbranded = 0 OR @p_include_brands = 'Y')
ORDER BY pre_type, w_isbranded, prb_brand LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
