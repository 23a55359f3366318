-- Stand-in for the database procedure: the modules of menu p_mod_menu, by parent and order.
-- @p_mod_menu varchar
SELECT * FROM ZModules WHERE mod_menu = @p_mod_menu ORDER BY ifnull(mod_parent, ''), mod_order, mod_id;
