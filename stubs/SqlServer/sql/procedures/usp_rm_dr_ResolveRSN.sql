-- Stand-in for the database procedure: the packet number of the deed with an RSN (no row for an unknown RSN).
-- @p_dr_rsn int
SELECT dr_packet_no FROM Deeds WHERE dr_RSN = @p_dr_rsn;
