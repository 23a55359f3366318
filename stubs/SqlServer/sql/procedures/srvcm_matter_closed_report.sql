-- Stand-in for the database procedure: the matter closed report (FormsDataSet.FormData), one row: the
-- matter, its client and lawyer, its open, close, review and destroy dates, archive number and location.
-- @p_cma_matter int
SELECT m.cma_matter, m.cma_desc, m.cma_client, c.cm_name AS client_name, m.cma_ppl, r.re_descript AS lawyer_name,
  m.cma_date_op, m.cma_date_cl, m.cma_review_date, m.cma_destroy_date, m.cma_destroy_date_actual, m.cma_arch_no, m.cma_location
FROM Matter m
LEFT JOIN Client c ON c.cm_client_no = m.cma_client
LEFT JOIN Resources r ON r.re_res_no = m.cma_ppl
WHERE m.cma_matter = @p_cma_matter;
