-- Stand-in for the database procedure: the ZModules row of id p_mod_id.
-- @p_mod_id int
SELECT * FROM ZModules WHERE mod_id = @p_mod_id;
