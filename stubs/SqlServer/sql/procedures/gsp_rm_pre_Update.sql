-- Stand-in for the database procedure: saves one template. p_action 'Add' inserts it and returns its new
-- p_pre_id (a type taken fails as a duplicate key); 'Modify' updates template p_pre_id if its action date is
-- still the one read (error 50000 if not). Both set the action date to now.
-- @p_action varchar
-- @p_pre_act_date datetime
-- @p_pre_act_user varchar
-- @p_pre_active varchar
-- @p_pre_desc varchar
-- @p_pre_discoverable varchar
-- @p_pre_doc_full_name varchar
-- @p_pre_doc_list varchar
-- @p_pre_field_list varchar
-- @p_pre_group varchar
-- @p_pre_id int OUTPUT
-- @p_pre_primary_merge varchar
-- @p_pre_prompt_list varchar
-- @p_pre_register varchar
-- @p_pre_ret_period int
-- @p_pre_save_name varchar
-- @p_pre_type varchar
-- @p_pre_wp_override varchar
-- @p_pre_var_tmp varchar
-- @p_pre_reg_user varchar
-- @p_pre_to_var varchar
-- @p_pre_doc_type varchar
-- @p_pre_info_type varchar
-- @p_pre_import_title varchar
-- @p_pre_import_author varchar
-- @p_pre_import_subject varchar
-- @p_pre_reg_date datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The document template was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Precedent_Reg WHERE pre_ID = @p_pre_id AND pre_act_date = @p_pre_act_date);
INSERT INTO Precedent_Reg (pre_type, pre_Wp_Override, pre_act_date, pre_act_user, pre_active, pre_desc, pre_discoverable, pre_doc_full_name,
  pre_doc_list, pre_doc_type, pre_field_list, pre_group, pre_import_author, pre_import_subject, pre_import_title, pre_info_type, pre_primary_merge,
  pre_prompt_list, pre_reg_date, pre_reg_user, pre_register, pre_ret_period, pre_save_name, pre_to_var, pre_var_tmp)
SELECT @p_pre_type, @p_pre_wp_override, @now, @p_pre_act_user, @p_pre_active, @p_pre_desc, @p_pre_discoverable, @p_pre_doc_full_name,
  @p_pre_doc_list, @p_pre_doc_type, @p_pre_field_list, @p_pre_group, @p_pre_import_author, @p_pre_import_subject, @p_pre_import_title,
  @p_pre_info_type, @p_pre_primary_merge, @p_pre_prompt_list, @p_pre_reg_date, @p_pre_reg_user, @p_pre_register, @p_pre_ret_period,
  @p_pre_save_name, @p_pre_to_var, @p_pre_var_tmp
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_pre_id" WHERE @p_action = 'Add';
UPDATE Precedent_Reg SET pre_type = @p_pre_type, pre_Wp_Override = @p_pre_wp_override, pre_act_date = @now, pre_act_user = @p_pre_act_user,
  pre_active = @p_pre_active, pre_desc = @p_pre_desc, pre_discoverable = @p_pre_discoverable, pre_doc_full_name = @p_pre_doc_full_name,
  pre_doc_list = @p_pre_doc_list, pre_doc_type = @p_pre_doc_type, pre_field_list = @p_pre_field_list, pre_group = @p_pre_group,
  pre_import_author = @p_pre_import_author, pre_import_subject = @p_pre_import_subject, pre_import_title = @p_pre_import_title,
  pre_info_type = @p_pre_info_type, pre_primary_merge = @p_pre_primary_merge, pre_prompt_list = @p_pre_prompt_list, pre_reg_date = @p_pre_reg_date,
  pre_reg_user = @p_pre_reg_user, pre_register = @p_pre_register, pre_ret_period = @p_pre_ret_period, pre_save_name = @p_pre_save_name,
  pre_to_var = @p_pre_to_var, pre_var_tmp = @p_pre_var_tmp
WHERE @p_action = 'Modify' AND pre_ID = @p_pre_id;
