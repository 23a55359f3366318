-- Stand-in for the database procedure: deeds of a client, with their client's name and short name, by packet
-- number.
-- @p_dr_client varchar
SELECT d.*, c.cm_init_name AS client_name, c.cm_sname AS client_sname FROM Deeds d LEFT JOIN Client c ON c.cm_client_no = d.dr_client
WHERE d.dr_client = @p_dr_client
ORDER BY d.dr_packet_no, d.dr_RSN;
