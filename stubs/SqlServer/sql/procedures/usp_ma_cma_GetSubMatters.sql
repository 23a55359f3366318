-- Stand-in for the database procedure: the matters linked under a master matter.
-- @p_cma_matter int
SELECT m.cma_matter, m.cma_desc, m.cma_client, c.cm_name AS wt_client_name, m.cma_ppl, m.cma_date_op, m.cma_date_cl
FROM Matter m LEFT JOIN Client c ON c.cm_client_no = m.cma_client
WHERE m.cma_master = @p_cma_matter
ORDER BY m.cma_matter;
