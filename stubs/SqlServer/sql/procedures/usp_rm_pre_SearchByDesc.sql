-- Stand-in for the database procedure: the templates whose description starts with p_pre_desc (a LIKE
-- pattern), by description, at most p_max_records (0 for all): p_pre_include_inactive 'N' leaves out those not
-- active, p_pre_include_inactive_groups 'N' those of a group without an active template, p_file_type '%' any
-- file, else only files of that extension; p_include_brands 'Y' adds their branded variants.
-- @p_pre_desc varchar
-- @p_pre_include_inactive varchar = 'Y'
-- @p_pre_include_inactive_groups varchar = 'Y'
-- @p_file_type varchar = '%'
-- @p_max_records int = 0
-- @p_include_brands varchar = 'N'
SELECT * FROM Precedent_Reg_Search s
WHERE pre_desc LIKE @p_pre_desc || '%' AND (@p_pre_include_inactive = 'Y' OR pre_active = 'Y')
  AND (@p_pre_include_inactive_groups = 'Y' OR EXISTS (SELECT 1 FROM Precedent_Reg g WHERE g.pre_group IS s.pre_group AND g.pre_active = 'Y'))
  AND (@p_file_type = '%' OR pre_doc_full_name LIKE '%.' || @p_file_type) AND (w_isbranded = 0 OR @p_include_brands = 'Y')
ORDER BY pre_desc, pre_type, w_isbranded, prb_brand LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
