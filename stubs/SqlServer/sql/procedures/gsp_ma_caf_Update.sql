-- Stand-in for the database procedure: saves one work attribute (a variable of a template). p_action 'Add'
-- inserts it (its field id new in the template), 'Modify' updates p_caf_ID if its action date is still the
-- one read (error 50000 if not).
-- @p_action varchar
-- @p_caf_ID int
-- @p_caf_work_type varchar
-- @p_caf_field_id varchar
-- @p_caf_desc varchar
-- @p_caf_data_type varchar
-- @p_caf_mandatory varchar
-- @p_caf_act_date datetime
-- @p_caf_act_user varchar
-- @p_caf_help_text varchar
-- @p_caf_party varchar
-- @p_caf_par_code varchar
-- @p_caf_condition varchar
-- @p_caf_action varchar
-- @p_caf_prompt varchar
-- @p_caf_dec_places int
-- @p_caf_init_value varchar
-- @p_caf_init_amount decimal
-- @p_caf_init_date datetime
-- @p_caf_init_entity varchar
-- @p_caf_visible varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Attribute ' || @p_caf_field_id || ' already exists in template ' || @p_caf_work_type || '.' AS "@error"
WHERE EXISTS (SELECT 1 FROM Work_Attribute WHERE caf_work_type = @p_caf_work_type AND caf_field_id = @p_caf_field_id
              AND (@p_action = 'Add' OR caf_ID <> @p_caf_ID));
SELECT 'The work attribute was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Work_Attribute WHERE caf_ID = @p_caf_ID AND caf_act_date = @p_caf_act_date);
INSERT INTO Work_Attribute (caf_work_type, caf_field_id, caf_desc, caf_data_type, caf_mandatory, caf_act_date, caf_act_user, caf_help_text,
  caf_party, caf_par_code, caf_condition, caf_action, caf_prompt, caf_dec_places, caf_init_value, caf_init_amount, caf_init_date,
  caf_init_entity, caf_visible)
SELECT @p_caf_work_type, @p_caf_field_id, @p_caf_desc, @p_caf_data_type, @p_caf_mandatory, @now, @p_caf_act_user, @p_caf_help_text,
  @p_caf_party, @p_caf_par_code, @p_caf_condition, @p_caf_action, @p_caf_prompt, @p_caf_dec_places, @p_caf_init_value, @p_caf_init_amount,
  @p_caf_init_date, @p_caf_init_entity, @p_caf_visible
WHERE @p_action = 'Add';
UPDATE Work_Attribute SET caf_work_type = @p_caf_work_type, caf_field_id = @p_caf_field_id, caf_desc = @p_caf_desc,
  caf_data_type = @p_caf_data_type, caf_mandatory = @p_caf_mandatory, caf_act_date = @now, caf_act_user = @p_caf_act_user,
  caf_help_text = @p_caf_help_text, caf_party = @p_caf_party, caf_par_code = @p_caf_par_code, caf_condition = @p_caf_condition,
  caf_action = @p_caf_action, caf_prompt = @p_caf_prompt, caf_dec_places = @p_caf_dec_places, caf_init_value = @p_caf_init_value,
  caf_init_amount = @p_caf_init_amount, caf_init_date = @p_caf_init_date, caf_init_entity = @p_caf_init_entity, caf_visible = @p_caf_visible
WHERE @p_action = 'Modify' AND caf_ID = @p_caf_ID;
