-- Stand-in for the database procedure: the anticipated outlays (estimated disbursements) of a matter to print
-- (FormsDataSet.FormData): one row each, with the matter, its client and the running total.
-- @p_matter int
-- @p_option varchar
SELECT m.cma_matter, m.cma_desc, m.cma_client, c.cm_name AS client_name, d.mde_id, d.mde_code, d.mde_units, d.mde_amount, d.mde_remarks,
  (SELECT sum(x.mde_amount) FROM Matter_Est_Disbursements x WHERE x.mde_file_ind = 'M' AND x.mde_file_no = d.mde_file_no AND x.mde_id <= d.mde_id) AS running_total
FROM Matter_Est_Disbursements d
JOIN Matter m ON m.cma_matter = d.mde_file_no
LEFT JOIN Client c ON c.cm_client_no = m.cma_client
WHERE d.mde_file_ind = 'M' AND d.mde_file_no = @p_matter
ORDER BY d.mde_id;
