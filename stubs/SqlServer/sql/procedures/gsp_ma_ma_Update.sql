-- Stand-in for the database procedure: saves one attribute value of a file. p_action 'Add' inserts it and
-- returns the new id, 'Modify' updates p_ma_id if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_ma_id int OUTPUT
-- @p_ma_file_ind varchar
-- @p_ma_matter int
-- @p_ma_field_id varchar
-- @p_ma_value varchar
-- @p_ma_date datetime
-- @p_ma_amount decimal
-- @p_ma_entity varchar
-- @p_ma_act_user varchar
-- @p_ma_act_date datetime
-- @p_ma_caf_ID int
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The attribute value was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Matter_Att_Values WHERE ma_ID = @p_ma_id AND ma_act_date = @p_ma_act_date);
INSERT INTO Matter_Att_Values (ma_file_ind, ma_matter, ma_field_id, ma_value, ma_date, ma_amount, ma_entity, ma_act_user, ma_act_date, ma_caf_ID)
SELECT @p_ma_file_ind, @p_ma_matter, @p_ma_field_id, @p_ma_value, @p_ma_date, @p_ma_amount, @p_ma_entity, @p_ma_act_user, @now, @p_ma_caf_ID
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_ma_id" WHERE @p_action = 'Add';
UPDATE Matter_Att_Values SET ma_file_ind = @p_ma_file_ind, ma_matter = @p_ma_matter, ma_field_id = @p_ma_field_id, ma_value = @p_ma_value,
  ma_date = @p_ma_date, ma_amount = @p_ma_amount, ma_entity = @p_ma_entity, ma_act_user = @p_ma_act_user, ma_act_date = @now,
  ma_caf_ID = @p_ma_caf_ID
WHERE @p_action = 'Modify' AND ma_ID = @p_ma_id;
