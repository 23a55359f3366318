-- Stand-in for the database procedure: saves one module (ZModules). p_action 'Add' inserts it, any other action
-- updates row p_mod_id if its action date is still p_mod_act_date (error 50000 if not); both stamp the action
-- date.
-- @p_action varchar
-- @p_mod_act_date datetime
-- @p_mod_act_user varchar
-- @p_mod_application varchar
-- @p_mod_code varchar
-- @p_mod_id int
-- @p_mod_image int
-- @p_mod_internal varchar
-- @p_mod_menu varchar
-- @p_mod_module varchar
-- @p_mod_order int
-- @p_mod_parent varchar
-- @p_mod_prg_code varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The module was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM ZModules WHERE mod_id = @p_mod_id AND mod_act_date IS @p_mod_act_date);
INSERT INTO ZModules (mod_act_user, mod_application, mod_code, mod_image, mod_internal, mod_menu, mod_module,
  mod_order, mod_parent, mod_prg_code, mod_act_date)
SELECT @p_mod_act_user, @p_mod_application, @p_mod_code, @p_mod_image, @p_mod_internal, @p_mod_menu, @p_mod_module,
  @p_mod_order, @p_mod_parent, @p_mod_prg_code, @now WHERE @p_action = 'Add';
UPDATE ZModules SET mod_act_user = @p_mod_act_user, mod_application = @p_mod_application, mod_code = @p_mod_code,
  mod_image = @p_mod_image, mod_internal = @p_mod_internal, mod_menu = @p_mod_menu, mod_module = @p_mod_module,
  mod_order = @p_mod_order, mod_parent = @p_mod_parent, mod_prg_code = @p_mod_prg_code, mod_act_date = @now
WHERE @p_action <> 'Add' AND mod_id = @p_mod_id;
