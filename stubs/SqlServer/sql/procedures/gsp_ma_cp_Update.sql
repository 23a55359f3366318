-- Stand-in for the database procedure: saves one case plan action of a matter. p_action 'Add' inserts it and
-- returns its id (the matter must exist), 'Modify' updates p_cp_id if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_cp_id int OUTPUT
-- @p_cp_matter_no int
-- @p_cp_type varchar
-- @p_cp_sub_type varchar
-- @p_cp_details_code varchar
-- @p_cp_variable varchar
-- @p_cp_option varchar
-- @p_cp_action_value varchar
-- @p_cp_bup_item_no varchar
-- @p_cp_outcome_comment varchar
-- @p_cp_other varchar
-- @p_cp_act_date datetime
-- @p_cp_act_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Matter ' || @p_cp_matter_no || ' does not exist.' AS "@error"
WHERE @p_action = 'Add' AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_cp_matter_no);
SELECT 'The case plan action was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Action WHERE cp_id = @p_cp_id AND cp_act_date = @p_cp_act_date);
INSERT INTO Action (cp_matter_no, cp_type, cp_sub_type, cp_details_code, cp_variable, cp_option, cp_action_value, cp_bup_item_no,
  cp_outcome_comment, cp_other, cp_act_date, cp_act_user)
SELECT @p_cp_matter_no, @p_cp_type, @p_cp_sub_type, @p_cp_details_code, @p_cp_variable, @p_cp_option, @p_cp_action_value, @p_cp_bup_item_no,
  @p_cp_outcome_comment, @p_cp_other, @now, @p_cp_act_user
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_cp_id" WHERE @p_action = 'Add';
UPDATE Action SET cp_matter_no = @p_cp_matter_no, cp_type = @p_cp_type, cp_sub_type = @p_cp_sub_type, cp_details_code = @p_cp_details_code,
  cp_variable = @p_cp_variable, cp_option = @p_cp_option, cp_action_value = @p_cp_action_value, cp_bup_item_no = @p_cp_bup_item_no,
  cp_outcome_comment = @p_cp_outcome_comment, cp_other = @p_cp_other, cp_act_date = @now, cp_act_user = @p_cp_act_user
WHERE @p_action = 'Modify' AND cp_id = @p_cp_id;
