-- Stand-in for the database procedure: a matter opened for work (OpenMatterDataSet.OpenMatter) - the matter
-- with its client, lawyer and control record - only when the user may see it (as usp_mw_GetMatter).
-- @p_cma_matter int
-- @p_sec_levels varchar
-- @p_act_user varchar
SELECT m.*, c.cm_name AS wt_client_name, r.re_descript AS wt_ppl_desc, mc.cmac_no_inx, mc.cmac_trt_tot
FROM Matter m
LEFT JOIN Client c ON c.cm_client_no = m.cma_client
LEFT JOIN Resources r ON r.re_res_no = m.cma_ppl
LEFT JOIN MatterControl mc ON mc.cmac_matter = m.cma_matter
WHERE m.cma_matter = @p_cma_matter
  AND (dbo.fn_lookup(m.cma_sec_level, @p_sec_levels, ',') > 0 OR (m.cma_sec_level = '$' AND (m.cma_ppl = @p_act_user OR m.cma_partner = @p_act_user)));
