-- Stand-in for the database procedure: deeds lodged (received, dr_date_rec) between the two dates, with their
-- client's name and short name, by packet number, at most p_max_records (0: all).
-- @p_lodge_datef datetime
-- @p_lodge_datet datetime
-- @p_max_records int
SELECT d.*, c.cm_init_name AS client_name, c.cm_sname AS client_sname FROM Deeds d LEFT JOIN Client c ON c.cm_client_no = d.dr_client
WHERE date(d.dr_date_rec) BETWEEN date(@p_lodge_datef) AND date(@p_lodge_datet)
ORDER BY d.dr_packet_no, d.dr_RSN
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
