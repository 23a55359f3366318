-- Stand-in for the database procedure: saves one menu entry (ZMenus). p_action 'Add' inserts it, any other action
-- updates row p_mnu_id if its action date is still p_mnu_act_date (error 50000 if not); both stamp the action
-- date.
-- @p_action varchar
-- @p_mnu_act_date datetime
-- @p_mnu_act_user varchar
-- @p_mnu_hidden varchar
-- @p_mnu_id int
-- @p_mnu_menu varchar
-- @p_mnu_module varchar
-- @p_mnu_order int
-- @p_mnu_prg_code varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The menu entry was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM ZMenus WHERE mnu_ID = @p_mnu_id AND mnu_act_date IS @p_mnu_act_date);
INSERT INTO ZMenus (mnu_act_user, mnu_hidden, mnu_menu, mnu_module, mnu_order, mnu_prg_code, mnu_act_date)
SELECT @p_mnu_act_user, @p_mnu_hidden, @p_mnu_menu, @p_mnu_module, @p_mnu_order, @p_mnu_prg_code, @now WHERE @p_action
  = 'Add';
UPDATE ZMenus SET mnu_act_user = @p_mnu_act_user, mnu_hidden = @p_mnu_hidden, mnu_menu = @p_mnu_menu, mnu_module =
  @p_mnu_module, mnu_order = @p_mnu_order, mnu_prg_code = @p_mnu_prg_code, mnu_act_date = @now
WHERE @p_action <> 'Add' AND mnu_ID = @p_mnu_id;
