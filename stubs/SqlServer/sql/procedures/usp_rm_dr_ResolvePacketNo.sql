-- Stand-in for the database procedure: the RSN of the deed with a packet number (no row when none has it).
-- @p_dr_packet_no varchar
SELECT dr_RSN FROM Deeds WHERE dr_packet_no = @p_dr_packet_no ORDER BY dr_RSN LIMIT 1;
