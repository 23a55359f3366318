-- Stand-in for the database procedure: the templates whose type starts with p_pre_type (a LIKE pattern), by
-- type, at most p_max_records (0 for all): p_file_ind the file indicator they merge with (pre_primary_merge;
-- '' for any), p_pre_active their active flag (a LIKE pattern), p_pre_register their register ('' for any);
-- p_include_brands 'Y' adds their branded variants.
-- @p_pre_type varchar = '%'
-- @p_max_records int = 0
-- @p_file_ind varchar = ''
-- @p_pre_active varchar = '%'
-- @p_pre_register varchar = ''
-- @p_include_brands varchar = 'N'
SELECT * FROM Precedent_Reg_Search
WHERE pre_type LIKE @p_pre_type || '%' AND (@p_file_ind = '' OR pre_primary_merge = @p_file_ind) AND pre_active LIKE @p_pre_active
  AND (@p_pre_register = '' OR pre_register = @p_pre_register) AND (w_isbranded = 0 OR @p_include_brands = 'Y')
ORDER BY pre_type, w_isbranded, prb_brand LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
