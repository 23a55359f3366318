-- Stand-in for the database procedure: the matters mapped to client web resource p_re_res_no, with the
-- resource's, matter's and client's names, by matter, at most p_max_records (0 for all).
-- @p_re_res_no varchar
-- @p_max_records int = 0
SELECT cwam_id, cwam_res_no, re_descript, cwam_matter, cma_desc, cma_client, cm_name, cwam_act_date, cwam_act_user
FROM Resource_CWA_Matters LEFT JOIN Resources ON re_res_no = cwam_res_no LEFT JOIN Matter ON cma_matter = cwam_matter LEFT JOIN Client ON cm_client_no = cma_client
WHERE cwam_res_no = @p_re_res_no ORDER BY cwam_matter LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
