-- Stand-in for the database procedure: the modules of menu p_mod_menu under parent module p_mod_parent ('' or NULL:
-- the top level), in order.
-- @p_mod_menu varchar
-- @p_mod_parent varchar
SELECT * FROM ZModules WHERE mod_menu = @p_mod_menu AND ifnull(mod_parent, '') = ifnull(@p_mod_parent, '')
ORDER BY mod_order, mod_id;
