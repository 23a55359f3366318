-- Stand-in for the database procedure: the ZMenus row (menu entry) of id p_mnu_id.
-- @p_mnu_id int
SELECT * FROM ZMenus WHERE mnu_ID = @p_mnu_id;
