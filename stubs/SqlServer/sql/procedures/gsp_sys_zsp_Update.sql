-- Stand-in for the database procedure: saves one outside search parameter. 'Add' inserts it for method
-- p_zsp_zsm_id (error 50000 for an unknown method); 'Modify' updates parameter p_zsp_id if its action date is
-- still the one read (error 50000 if not). Both set the action date to now.
-- @p_action varchar
-- @p_zsp_act_date datetime
-- @p_zsp_act_user varchar
-- @p_zsp_description varchar
-- @p_zsp_direction varchar
-- @p_zsp_display_control_type varchar
-- @p_zsp_display_order int
-- @p_zsp_id int
-- @p_zsp_label varchar
-- @p_zsp_length int
-- @p_zsp_mandatory varchar
-- @p_zsp_name varchar
-- @p_zsp_selection_list varchar
-- @p_zsp_type varchar
-- @p_zsp_zsm_id int
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Search method ' || @p_zsp_zsm_id || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM ZSearch_Methods WHERE zsm_ID = @p_zsp_zsm_id);
SELECT 'The search parameter was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM ZSearch_Parameters WHERE zsp_ID = @p_zsp_id AND zsp_act_date = @p_zsp_act_date);
INSERT INTO ZSearch_Parameters (zsp_name, zsp_label, zsp_description, zsp_type, zsp_length, zsp_mandatory, zsp_display_control_type,
  zsp_display_order, zsp_selection_list, zsp_direction, zsp_zsm_ID, zsp_ins_date, zsp_ins_user, zsp_act_date, zsp_act_user)
SELECT @p_zsp_name, @p_zsp_label, @p_zsp_description, @p_zsp_type, @p_zsp_length, @p_zsp_mandatory, @p_zsp_display_control_type,
  @p_zsp_display_order, @p_zsp_selection_list, @p_zsp_direction, @p_zsp_zsm_id, @now, @p_zsp_act_user, @now, @p_zsp_act_user
WHERE @p_action = 'Add';
UPDATE ZSearch_Parameters SET zsp_name = @p_zsp_name, zsp_label = @p_zsp_label, zsp_description = @p_zsp_description, zsp_type = @p_zsp_type,
  zsp_length = @p_zsp_length, zsp_mandatory = @p_zsp_mandatory, zsp_display_control_type = @p_zsp_display_control_type,
  zsp_display_order = @p_zsp_display_order, zsp_selection_list = @p_zsp_selection_list, zsp_direction = @p_zsp_direction,
  zsp_zsm_ID = @p_zsp_zsm_id, zsp_act_date = @now, zsp_act_user = @p_zsp_act_user
WHERE @p_action = 'Modify' AND zsp_ID = @p_zsp_id;
