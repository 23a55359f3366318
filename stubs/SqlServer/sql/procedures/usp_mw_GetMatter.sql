-- Stand-in for the database procedure: one matter as usp_ma_cma_GetMatter reads it, only when the user may
-- see it (its security level is in p_sec_levels, or it is private ('$') and the user is its lawyer or
-- partner); p_found is 'Y' when the matter exists at all, seen or not.
-- @p_cma_matter int
-- @p_sec_levels varchar
-- @p_act_user varchar
-- @p_found varchar OUTPUT
SELECT CASE WHEN EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_cma_matter) THEN 'Y' ELSE 'N' END AS "@p_found";
SELECT m.*, c.cm_name AS wt_client_name, r.re_descript AS wt_ppl_desc, wt.Par_Descript AS wt_wt_desc
FROM Matter m
LEFT JOIN Client c ON c.cm_client_no = m.cma_client
LEFT JOIN Resources r ON r.re_res_no = m.cma_ppl
LEFT JOIN Parameters wt ON wt.Par_Type = 'WT' AND wt.Par_Code = m.cma_work_typ
WHERE m.cma_matter = @p_cma_matter
  AND (dbo.fn_lookup(m.cma_sec_level, @p_sec_levels, ',') > 0 OR (m.cma_sec_level = '$' AND (m.cma_ppl = @p_act_user OR m.cma_partner = @p_act_user)));
