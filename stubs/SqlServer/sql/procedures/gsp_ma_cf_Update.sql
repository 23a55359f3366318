-- Stand-in for the database procedure: saves one case plan framework entry. p_action 'Add' inserts it,
-- 'Modify' updates p_cf_id if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_cf_id int
-- @p_cf_template varchar
-- @p_cf_type varchar
-- @p_cf_sub_type varchar
-- @p_cf_details_code varchar
-- @p_cf_desc varchar
-- @p_cf_header varchar
-- @p_cf_header_type varchar
-- @p_cf_expanded varchar
-- @p_cf_display_var1 varchar
-- @p_cf_display_var2 varchar
-- @p_cf_colour1 varchar
-- @p_cf_colour2 varchar
-- @p_cf_update1 varchar
-- @p_cf_update2 varchar
-- @p_cf_update_var1 varchar
-- @p_cf_update_var2 varchar
-- @p_cf_blue_print_type varchar
-- @p_cf_document_var varchar
-- @p_cf_document_dir varchar
-- @p_cf_action_type varchar
-- @p_cf_action_value varchar
-- @p_cf_allow_bup varchar
-- @p_cf_bup_template varchar
-- @p_cf_bup_event varchar
-- @p_cf_bup_task varchar
-- @p_cf_bup_days int
-- @p_cf_act_date datetime
-- @p_cf_act_user varchar
-- @p_cf_display_dir1 varchar
-- @p_cf_display_dir2 varchar
-- @p_cf_update_dir1 varchar
-- @p_cf_update_dir2 varchar
-- @p_cf_bup_details varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The case plan entry was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Framework WHERE cf_id = @p_cf_id AND cf_act_date = @p_cf_act_date);
INSERT INTO Framework (cf_template, cf_type, cf_sub_type, cf_details_code, cf_desc, cf_header, cf_header_type, cf_expanded, cf_display_var1,
  cf_display_var2, cf_colour1, cf_colour2, cf_update1, cf_update2, cf_update_var1, cf_update_var2, cf_blue_print_type, cf_document_var,
  cf_document_dir, cf_action_type, cf_action_value, cf_allow_bup, cf_bup_template, cf_bup_event, cf_bup_task, cf_bup_days, cf_act_date,
  cf_act_user, cf_display_dir1, cf_display_dir2, cf_update_dir1, cf_update_dir2, cf_bup_details)
SELECT @p_cf_template, @p_cf_type, @p_cf_sub_type, @p_cf_details_code, @p_cf_desc, @p_cf_header, @p_cf_header_type, @p_cf_expanded,
  @p_cf_display_var1, @p_cf_display_var2, @p_cf_colour1, @p_cf_colour2, @p_cf_update1, @p_cf_update2, @p_cf_update_var1, @p_cf_update_var2,
  @p_cf_blue_print_type, @p_cf_document_var, @p_cf_document_dir, @p_cf_action_type, @p_cf_action_value, @p_cf_allow_bup,
  @p_cf_bup_template, @p_cf_bup_event, @p_cf_bup_task, @p_cf_bup_days, @now, @p_cf_act_user, @p_cf_display_dir1, @p_cf_display_dir2,
  @p_cf_update_dir1, @p_cf_update_dir2, @p_cf_bup_details
WHERE @p_action = 'Add';
UPDATE Framework SET cf_template = @p_cf_template, cf_type = @p_cf_type, cf_sub_type = @p_cf_sub_type, cf_details_code = @p_cf_details_code,
  cf_desc = @p_cf_desc, cf_header = @p_cf_header, cf_header_type = @p_cf_header_type, cf_expanded = @p_cf_expanded,
  cf_display_var1 = @p_cf_display_var1, cf_display_var2 = @p_cf_display_var2, cf_colour1 = @p_cf_colour1, cf_colour2 = @p_cf_colour2,
  cf_update1 = @p_cf_update1, cf_update2 = @p_cf_update2, cf_update_var1 = @p_cf_update_var1, cf_update_var2 = @p_cf_update_var2,
  cf_blue_print_type = @p_cf_blue_print_type, cf_document_var = @p_cf_document_var, cf_document_dir = @p_cf_document_dir,
  cf_action_type = @p_cf_action_type, cf_action_value = @p_cf_action_value, cf_allow_bup = @p_cf_allow_bup,
  cf_bup_template = @p_cf_bup_template, cf_bup_event = @p_cf_bup_event, cf_bup_task = @p_cf_bup_task, cf_bup_days = @p_cf_bup_days,
  cf_act_date = @now, cf_act_user = @p_cf_act_user, cf_display_dir1 = @p_cf_display_dir1, cf_display_dir2 = @p_cf_display_dir2,
  cf_update_dir1 = @p_cf_update_dir1, cf_update_dir2 = @p_cf_update_dir2, cf_bup_details = @p_cf_bup_details
WHERE @p_action = 'Modify' AND cf_id = @p_cf_id;
