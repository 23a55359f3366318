-- Stand-in for the database procedure: deletes one menu entry (ZMenus), row p_mnu_id, if its action date is still
-- p_mnu_act_date (error 50000 if not, or if the row does not exist).
-- @p_action varchar
-- @p_mnu_act_date datetime
-- @p_mnu_act_user varchar
-- @p_mnu_id int
SELECT 'The menu entry was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ZMenus WHERE mnu_ID = @p_mnu_id AND mnu_act_date IS @p_mnu_act_date);
DELETE FROM ZMenus WHERE mnu_ID = @p_mnu_id;
