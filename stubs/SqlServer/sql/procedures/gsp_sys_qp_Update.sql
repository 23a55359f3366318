-- Stand-in for the database procedure: saves one query (UserQuery). p_action 'Add' inserts it, returning its new
-- id in p_qp_id, any other action updates row p_qp_id if its action date is still p_qp_act_date (error 50000 if
-- not); both stamp the action date.
-- @p_action varchar
-- @p_qp_act_date datetime
-- @p_qp_act_user varchar
-- @p_qp_auto_height varchar
-- @p_qp_description varchar
-- @p_qp_format_data varchar
-- @p_qp_group varchar
-- @p_qp_id int OUTPUT
-- @p_qp_menu varchar
-- @p_qp_options varchar
-- @p_qp_password varchar
-- @p_qp_proc_no varchar
-- @p_qp_prompt_parameters varchar
-- @p_qp_sql varchar
-- @p_qp_title varchar
-- @p_qp_menu_header varchar
-- @p_qp_website_view varchar
-- @p_qp_powerBi_navigation_view varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The query was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM UserQuery WHERE qp_id = @p_qp_id AND qp_act_date IS @p_qp_act_date);
INSERT INTO UserQuery (qp_act_user, qp_auto_height, qp_description, qp_format_data, qp_group, qp_menu, qp_options,
  qp_password, qp_proc_no, qp_prompt_parameters, qp_sql, qp_title, qp_menu_header, qp_website_view,
  qp_powerBi_navigation_view, qp_act_date)
SELECT @p_qp_act_user, @p_qp_auto_height, @p_qp_description, @p_qp_format_data, @p_qp_group, @p_qp_menu,
  @p_qp_options, @p_qp_password, @p_qp_proc_no, @p_qp_prompt_parameters, @p_qp_sql, @p_qp_title, @p_qp_menu_header,
  @p_qp_website_view, @p_qp_powerBi_navigation_view, @now WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_qp_id" WHERE @p_action = 'Add';
UPDATE UserQuery SET qp_act_user = @p_qp_act_user, qp_auto_height = @p_qp_auto_height, qp_description =
  @p_qp_description, qp_format_data = @p_qp_format_data, qp_group = @p_qp_group, qp_menu = @p_qp_menu, qp_options =
  @p_qp_options, qp_password = @p_qp_password, qp_proc_no = @p_qp_proc_no, qp_prompt_parameters =
  @p_qp_prompt_parameters, qp_sql = @p_qp_sql, qp_title = @p_qp_title, qp_menu_header = @p_qp_menu_header,
  qp_website_view = @p_qp_website_view, qp_powerBi_navigation_view = @p_qp_powerBi_navigation_view, qp_act_date = @now
WHERE @p_action <> 'Add' AND qp_id = @p_qp_id;
