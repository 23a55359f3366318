-- Stand-in for the database procedure: the deeds held for an entity, by packet number.
-- @p_dr_client varchar
SELECT * FROM Deeds WHERE dr_client = @p_dr_client ORDER BY dr_packet_no, dr_RSN;
