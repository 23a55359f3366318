-- Stand-in for the database procedure: deeds of an entity, as client or as one of the deed's parties, with their
-- client's name and short name, by packet number, at most p_max_records (0: all).
-- @p_dr_client varchar
-- @p_max_records int
SELECT d.*, c.cm_init_name AS client_name, c.cm_sname AS client_sname FROM Deeds d LEFT JOIN Client c ON c.cm_client_no = d.dr_client
WHERE d.dr_client = @p_dr_client OR EXISTS (SELECT 1 FROM VMatterParty1 p WHERE p.cmp_party_ind = 'D' AND p.cmp_matter = d.dr_RSN AND p.cmp_person = @p_dr_client)
ORDER BY d.dr_packet_no, d.dr_RSN
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
