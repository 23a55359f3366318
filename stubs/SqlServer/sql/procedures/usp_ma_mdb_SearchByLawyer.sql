-- Stand-in for the database procedure: the draft bills of the matters of a lawyer, as usp_ma_mdb_SearchAll
-- reads them; closed matters only when p_include_closed_matters is 'Y'.
-- @p_mdb_lawyer varchar
-- @p_include_closed_matters varchar
-- @p_max_records int = 0
SELECT d.*, m.cma_desc AS wt_matter_desc, m.cma_client AS wt_client, c.cm_name AS wt_client_name, m.cma_ppl AS wt_lawyer, m.cma_partner AS wt_partner
FROM DraftBill d JOIN Matter m ON m.cma_matter = d.mdb_matter_no LEFT JOIN Client c ON c.cm_client_no = m.cma_client
WHERE m.cma_ppl = @p_mdb_lawyer AND (m.cma_date_cl IS NULL OR @p_include_closed_matters = 'Y')
ORDER BY d.mdb_matter_no
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;
