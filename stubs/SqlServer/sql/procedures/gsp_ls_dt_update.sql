-- Stand-in for the database procedure: saves one data type. p_action 'Add' inserts it (returning the new dt_id), 'Modify'
-- updates it if its action date is still the one read (error 50000 if not); both return the new action date.
-- @p_action varchar
-- @p_dt_act_user varchar
-- @p_dt_act_date datetime OUTPUT
-- @p_dt_id int OUTPUT
-- @p_dt_data_type varchar(2)
-- @p_dt_desc varchar(30)
-- @p_dt_matter int
-- @p_dt_no_values varchar(1)
-- @p_dt_remark varchar(40)
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The data type was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_DataTypes WHERE dt_id = @p_dt_id AND dt_act_date = @p_dt_act_date) AND @p_action = 'Modify';
INSERT INTO ls_DataTypes (dt_data_type, dt_desc, dt_matter, dt_no_values, dt_remark, dt_act_date, dt_act_user)
SELECT @p_dt_data_type, @p_dt_desc, @p_dt_matter, @p_dt_no_values, @p_dt_remark, @now, @p_dt_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_dt_id" WHERE @p_action = 'Add';
UPDATE ls_DataTypes SET dt_data_type = @p_dt_data_type, dt_desc = @p_dt_desc, dt_matter = @p_dt_matter, dt_no_values = @p_dt_no_values, dt_remark = @p_dt_remark, dt_act_date = @now, dt_act_user = @p_dt_act_user
WHERE @p_action = 'Modify' AND dt_id = @p_dt_id;
SELECT @now AS "@p_dt_act_date";
