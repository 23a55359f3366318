-- Stand-in for the database procedure: deeds of the matters of a lawyer (cma_ppl), with their client's name and
-- short name, by packet number, at most p_max_records (0: all).
-- @p_cma_ppl varchar
-- @p_max_records int
SELECT d.*, c.cm_init_name AS client_name, c.cm_sname AS client_sname FROM Deeds d LEFT JOIN Client c ON c.cm_client_no = d.dr_client
WHERE EXISTS (SELECT 1 FROM Matter m WHERE m.cma_matter = d.dr_matter AND m.cma_ppl = @p_cma_ppl)
ORDER BY d.dr_packet_no, d.dr_RSN
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
