-- Stand-in for the database procedure: saves one Hotdocs variable mapping. p_action 'Add' inserts it,
-- 'Modify' updates p_hdv_id if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_hdv_id int
-- @p_hdv_template varchar
-- @p_hdv_import varchar
-- @p_hdv_variable varchar
-- @p_hdv_app_variable varchar
-- @p_hdv_app_variable_type varchar
-- @p_hdv_app_variable_description varchar
-- @p_hdv_app_variable_repeat_field varchar
-- @p_hdv_app_variable_options varchar
-- @p_hdv_directive varchar
-- @p_hdv_act_user varchar
-- @p_hdv_act_date datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The Hotdocs variable was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Hotdocs_Variables WHERE hdv_id = @p_hdv_id AND hdv_act_date = @p_hdv_act_date);
INSERT INTO Hotdocs_Variables (hdv_template, hdv_import, hdv_variable, hdv_app_variable, hdv_app_variable_type, hdv_app_variable_description,
  hdv_app_variable_repeat_field, hdv_app_variable_options, hdv_directive, hdv_act_user, hdv_act_date)
SELECT @p_hdv_template, @p_hdv_import, @p_hdv_variable, @p_hdv_app_variable, @p_hdv_app_variable_type, @p_hdv_app_variable_description,
  @p_hdv_app_variable_repeat_field, @p_hdv_app_variable_options, @p_hdv_directive, @p_hdv_act_user, @now
WHERE @p_action = 'Add';
UPDATE Hotdocs_Variables SET hdv_template = @p_hdv_template, hdv_import = @p_hdv_import, hdv_variable = @p_hdv_variable,
  hdv_app_variable = @p_hdv_app_variable, hdv_app_variable_type = @p_hdv_app_variable_type,
  hdv_app_variable_description = @p_hdv_app_variable_description, hdv_app_variable_repeat_field = @p_hdv_app_variable_repeat_field,
  hdv_app_variable_options = @p_hdv_app_variable_options, hdv_directive = @p_hdv_directive, hdv_act_user = @p_hdv_act_user,
  hdv_act_date = @now
WHERE @p_action = 'Modify' AND hdv_id = @p_hdv_id;
