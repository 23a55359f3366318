-- Stand-in for the database procedure: saves one template view. p_action 'Add' inserts it, 'Modify' updates
-- p_tv_id if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_tv_id int
-- @p_tv_template varchar
-- @p_tv_group varchar
-- @p_tv_seq int
-- @p_tv_variable varchar
-- @p_tv_label varchar
-- @p_tv_act_date datetime
-- @p_tv_act_user varchar
-- @p_tv_directive varchar
-- @p_tv_template_mtm varchar
-- @p_tv_event varchar
-- @p_tv_hidden varchar
-- @p_tv_resource_types varchar
-- @p_tv_system_types varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The template view was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Template_View WHERE tv_id = @p_tv_id AND tv_act_date = @p_tv_act_date);
INSERT INTO Template_View (tv_template, tv_group, tv_seq, tv_variable, tv_label, tv_act_date, tv_act_user, tv_directive, tv_template_mtm,
  tv_event, tv_hidden, tv_resource_types, tv_system_types)
SELECT @p_tv_template, @p_tv_group, @p_tv_seq, @p_tv_variable, @p_tv_label, @now, @p_tv_act_user, @p_tv_directive, @p_tv_template_mtm,
  @p_tv_event, @p_tv_hidden, @p_tv_resource_types, @p_tv_system_types
WHERE @p_action = 'Add';
UPDATE Template_View SET tv_template = @p_tv_template, tv_group = @p_tv_group, tv_seq = @p_tv_seq, tv_variable = @p_tv_variable,
  tv_label = @p_tv_label, tv_act_date = @now, tv_act_user = @p_tv_act_user, tv_directive = @p_tv_directive,
  tv_template_mtm = @p_tv_template_mtm, tv_event = @p_tv_event, tv_hidden = @p_tv_hidden, tv_resource_types = @p_tv_resource_types,
  tv_system_types = @p_tv_system_types
WHERE @p_action = 'Modify' AND tv_id = @p_tv_id;
