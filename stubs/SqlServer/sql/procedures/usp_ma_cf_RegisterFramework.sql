-- Stand-in for the database procedure: registers the case plan framework of a template: an entry for each
-- of its events (cf_type 'E', cf_details_code the event) and each task of them (cf_type 'T', cf_sub_type the
-- event, cf_details_code the task) that the framework lacks, described as the event or task, its other settings empty;
-- returns the framework.
-- @p_template varchar
-- @p_act_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
INSERT INTO Framework (cf_template, cf_type, cf_sub_type, cf_details_code, cf_desc, cf_header, cf_expanded, cf_allow_bup, cf_act_date, cf_act_user,
  cf_header_type, cf_display_var1, cf_display_var2, cf_colour1, cf_colour2, cf_update1, cf_update2, cf_update_var1, cf_update_var2,
  cf_blue_print_type, cf_document_var, cf_document_dir, cf_action_type, cf_action_value, cf_bup_template, cf_bup_event, cf_bup_task,
  cf_bup_days, cf_display_dir1, cf_display_dir2, cf_update_dir1, cf_update_dir2, cf_bup_details)
SELECT @p_template, 'E', '', mpd_event, mpd_desc, 'N', 'N', 'N', @now, @p_act_user,
  '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', 0, '', '', '', '', '' FROM Matter_Events e
WHERE mpd_type = @p_template
  AND NOT EXISTS (SELECT 1 FROM Framework WHERE cf_template = @p_template AND cf_type = 'E' AND cf_details_code = e.mpd_event);
INSERT INTO Framework (cf_template, cf_type, cf_sub_type, cf_details_code, cf_desc, cf_header, cf_expanded, cf_allow_bup, cf_act_date, cf_act_user,
  cf_header_type, cf_display_var1, cf_display_var2, cf_colour1, cf_colour2, cf_update1, cf_update2, cf_update_var1, cf_update_var2,
  cf_blue_print_type, cf_document_var, cf_document_dir, cf_action_type, cf_action_value, cf_bup_template, cf_bup_event, cf_bup_task,
  cf_bup_days, cf_display_dir1, cf_display_dir2, cf_update_dir1, cf_update_dir2, cf_bup_details)
SELECT @p_template, 'T', met_event, met_task, met_desc, 'N', 'N', 'N', @now, @p_act_user,
  '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', '', 0, '', '', '', '', '' FROM Matter_Event_Tasks t
WHERE met_type = @p_template
  AND NOT EXISTS (SELECT 1 FROM Framework WHERE cf_template = @p_template AND cf_type = 'T' AND cf_sub_type = t.met_event
                  AND cf_details_code = t.met_task);
SELECT * FROM Framework WHERE cf_template = @p_template ORDER BY cf_type, cf_sub_type, cf_details_code, cf_id;
