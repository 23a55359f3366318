-- Stand-in for the database procedure: deeds released and not returned since, with their client's name and short
-- name, by packet number, at most p_max_records (0: all).
-- @p_max_records int
SELECT d.*, c.cm_init_name AS client_name, c.cm_sname AS client_sname FROM Deeds d LEFT JOIN Client c ON c.cm_client_no = d.dr_client
WHERE d.dr_date_rel IS NOT NULL AND (d.dr_date_ret IS NULL OR d.dr_date_ret < d.dr_date_rel)
ORDER BY d.dr_packet_no, d.dr_RSN
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
