-- Stand-in for the database procedure: one deed (no row for an unknown RSN).
-- @p_dr_rsn int
SELECT * FROM Deeds WHERE dr_RSN = @p_dr_rsn;
