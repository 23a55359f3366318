-- Stand-in for the database procedure: the entries of menu p_mnu_menu with their module (ZModules of that menu and
-- code mnu_module) and program title, by module and order (MenuModulesSearchDataSet.VZMenuModules).
-- @p_mnu_menu varchar
SELECT m.*, d.mod_id, d.mod_module, d.mod_parent, d.mod_order, d.mod_image, p.prg_title
FROM ZMenus m
LEFT JOIN ZModules d ON d.mod_menu = m.mnu_menu AND d.mod_code = m.mnu_module
LEFT JOIN Programs p ON p.prg_code = m.mnu_prg_code
WHERE m.mnu_menu = @p_mnu_menu ORDER BY m.mnu_module, m.mnu_order, m.mnu_ID;
