-- Stand-in for the database procedure: the deeds of a list of RSNs (comma-separated).
-- @p_dr_rsns varchar
SELECT * FROM Deeds WHERE instr(',' || replace(ifnull(@p_dr_rsns, ''), ' ', '') || ',', ',' || dr_RSN || ',') > 0 ORDER BY dr_RSN;
