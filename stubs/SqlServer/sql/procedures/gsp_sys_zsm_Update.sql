-- Stand-in for the database procedure: saves one outside search method. 'Add' inserts it and returns its new
-- p_zsm_id; 'Modify' updates method p_zsm_id if its action date is still the one read (error 50000 if not). Both
-- set the action date to now and return it in p_zsm_act_date.
-- @p_action varchar
-- @p_zsm_act_date datetime OUTPUT
-- @p_zsm_act_user varchar
-- @p_zsm_code varchar
-- @p_zsm_description varchar
-- @p_zsm_id int OUTPUT
-- @p_zsm_name varchar
-- @p_zsm_visible varchar
-- @p_zsm_dependant_zsm_ids varchar
-- @p_zsm_dependant_inputs varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The search method was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM ZSearch_Methods WHERE zsm_ID = @p_zsm_id AND zsm_act_date = @p_zsm_act_date);
INSERT INTO ZSearch_Methods (zsm_code, zsm_name, zsm_description, zsm_visible, zsm_dependant_zsm_ids, zsm_dependant_inputs, zsm_ins_date,
  zsm_ins_user, zsm_act_date, zsm_act_user)
SELECT @p_zsm_code, @p_zsm_name, @p_zsm_description, @p_zsm_visible, @p_zsm_dependant_zsm_ids, @p_zsm_dependant_inputs, @now, @p_zsm_act_user,
  @now, @p_zsm_act_user
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_zsm_id" WHERE @p_action = 'Add';
UPDATE ZSearch_Methods SET zsm_code = @p_zsm_code, zsm_name = @p_zsm_name, zsm_description = @p_zsm_description, zsm_visible = @p_zsm_visible,
  zsm_dependant_zsm_ids = @p_zsm_dependant_zsm_ids, zsm_dependant_inputs = @p_zsm_dependant_inputs, zsm_act_date = @now, zsm_act_user = @p_zsm_act_user
WHERE @p_action = 'Modify' AND zsm_ID = @p_zsm_id;
SELECT @now AS "@p_zsm_act_date";
