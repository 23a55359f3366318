-- Stand-in for the database procedure: registers an application variable for Hotdocs in a template: maps it
-- to a Hotdocs variable of the same name unless the template maps it already, taking its type, description
-- and directive from the template's work attribute or the system variable of that name; returns the mapping.
-- @p_hdv_template varchar
-- @p_hdv_act_user varchar
-- @p_hdv_app_variable varchar
INSERT INTO Hotdocs_Variables (hdv_template, hdv_import, hdv_variable, hdv_app_variable, hdv_app_variable_type, hdv_app_variable_description,
  hdv_app_variable_repeat_field, hdv_app_variable_options, hdv_directive, hdv_act_user, hdv_act_date)
SELECT @p_hdv_template, 'N', @p_hdv_app_variable, @p_hdv_app_variable,
  ifnull((SELECT caf_data_type FROM Work_Attribute WHERE caf_work_type IN (@p_hdv_template, 'ZZZZ') AND caf_field_id = @p_hdv_app_variable), ''),
  ifnull((SELECT caf_desc FROM Work_Attribute WHERE caf_work_type IN (@p_hdv_template, 'ZZZZ') AND caf_field_id = @p_hdv_app_variable),
         ifnull((SELECT zsv_description FROM ZSysVar WHERE zsv_variable = @p_hdv_app_variable), '')),
  '', '', ifnull((SELECT zsv_directive FROM ZSysVar WHERE zsv_variable = @p_hdv_app_variable), ''),
  @p_hdv_act_user, strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE NOT EXISTS (SELECT 1 FROM Hotdocs_Variables WHERE hdv_template = @p_hdv_template AND hdv_app_variable = @p_hdv_app_variable);
SELECT * FROM Hotdocs_Variables WHERE hdv_template = @p_hdv_template AND hdv_app_variable = @p_hdv_app_variable;
