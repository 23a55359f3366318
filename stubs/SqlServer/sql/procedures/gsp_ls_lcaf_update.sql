-- Stand-in for the database procedure: saves one case attribute. p_action 'Add' inserts it (returning the new lcaf_id), 'Modify'
-- updates it if its action date is still the one read (error 50000 if not); both return the new action date.
-- @p_action varchar
-- @p_lcaf_act_user varchar
-- @p_lcaf_act_date datetime OUTPUT
-- @p_lcaf_id int OUTPUT
-- @p_lcaf_data_type varchar(2)
-- @p_lcaf_desc varchar(30)
-- @p_lcaf_disp_seq int
-- @p_lcaf_field_id varchar(2)
-- @p_lcaf_help_text varchar(50)
-- @p_lcaf_mandatory varchar(1)
-- @p_lcaf_matter int
-- @p_lcaf_remarks7 varchar(1024)
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The case attribute was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_CaseAttributes WHERE lcaf_id = @p_lcaf_id AND lcaf_act_date = @p_lcaf_act_date) AND @p_action = 'Modify';
INSERT INTO ls_CaseAttributes (lcaf_data_type, lcaf_desc, lcaf_disp_seq, lcaf_field_id, lcaf_help_text, lcaf_mandatory, lcaf_matter, lcaf_remarks7, lcaf_act_date, lcaf_act_user)
SELECT @p_lcaf_data_type, @p_lcaf_desc, @p_lcaf_disp_seq, @p_lcaf_field_id, @p_lcaf_help_text, @p_lcaf_mandatory, @p_lcaf_matter, @p_lcaf_remarks7, @now, @p_lcaf_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_lcaf_id" WHERE @p_action = 'Add';
UPDATE ls_CaseAttributes SET lcaf_data_type = @p_lcaf_data_type, lcaf_desc = @p_lcaf_desc, lcaf_disp_seq = @p_lcaf_disp_seq, lcaf_field_id = @p_lcaf_field_id, lcaf_help_text = @p_lcaf_help_text, lcaf_mandatory = @p_lcaf_mandatory, lcaf_matter = @p_lcaf_matter, lcaf_remarks7 = @p_lcaf_remarks7, lcaf_act_date = @now, lcaf_act_user = @p_lcaf_act_user
WHERE @p_action = 'Modify' AND lcaf_id = @p_lcaf_id;
SELECT @now AS "@p_lcaf_act_date";
