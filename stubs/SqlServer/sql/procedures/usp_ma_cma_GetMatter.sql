-- Stand-in for the database procedure: one matter (MatterDataSet.Matters) with the names of its client and
-- lawyer and the description of its work type (parameter type WT).
-- @p_cma_matter int
SELECT m.*, c.cm_name AS wt_client_name, r.re_descript AS wt_ppl_desc, wt.Par_Descript AS wt_wt_desc
FROM Matter m
LEFT JOIN Client c ON c.cm_client_no = m.cma_client
LEFT JOIN Resources r ON r.re_res_no = m.cma_ppl
LEFT JOIN Parameters wt ON wt.Par_Type = 'WT' AND wt.Par_Code = m.cma_work_typ
WHERE m.cma_matter = @p_cma_matter;
