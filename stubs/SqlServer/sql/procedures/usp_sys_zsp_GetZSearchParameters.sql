-- Stand-in for the database procedure: the parameters (inputs and response fields) of outside search method
-- p_zsp_zsm_ID (0 for those of every method), by method and display order. p_provider does not narrow them.
-- @p_provider varchar
-- @p_zsp_zsm_ID int = 0
SELECT * FROM ZSearch_Parameters WHERE COALESCE(@p_zsp_zsm_ID, 0) = 0 OR zsp_zsm_ID = @p_zsp_zsm_ID
ORDER BY zsp_zsm_ID, zsp_display_order, zsp_ID;
