-- Stand-in for the database procedure: the open matters (no close date) of a client, as usp_ma_cma_GetMatter
-- reads them.
-- @p_cma_client varchar
SELECT m.*, c.cm_name AS wt_client_name, r.re_descript AS wt_ppl_desc
FROM Matter m
LEFT JOIN Client c ON c.cm_client_no = m.cma_client
LEFT JOIN Resources r ON r.re_res_no = m.cma_ppl
WHERE m.cma_client = @p_cma_client AND m.cma_date_cl IS NULL
ORDER BY m.cma_matter;
