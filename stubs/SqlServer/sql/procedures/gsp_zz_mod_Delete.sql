-- Stand-in for the database procedure: deletes one module (ZModules), row p_mod_id, if its action date is still
-- p_mod_act_date (error 50000 if not, or if the row does not exist).
-- @p_action varchar
-- @p_mod_act_date datetime
-- @p_mod_act_user varchar
-- @p_mod_id int
SELECT 'The module was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ZModules WHERE mod_id = @p_mod_id AND mod_act_date IS @p_mod_act_date);
DELETE FROM ZModules WHERE mod_id = @p_mod_id;
