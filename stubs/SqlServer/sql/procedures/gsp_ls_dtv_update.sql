-- Stand-in for the database procedure: saves one data value. p_action 'Add' inserts it (returning the new dtv_id), 'Modify'
-- updates it if its action date is still the one read (error 50000 if not); both return the new action date.
-- @p_action varchar
-- @p_dtv_act_user varchar
-- @p_dtv_act_date datetime OUTPUT
-- @p_dtv_id int OUTPUT
-- @p_dtv_data_type varchar(2)
-- @p_dtv_matter int
-- @p_dtv_value varchar(128)
-- @p_dtv_name varchar(40)
-- @p_dtv_organisation varchar(40)
-- @p_dtv_position varchar(40)
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The data value was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_DataValues WHERE dtv_id = @p_dtv_id AND dtv_act_date = @p_dtv_act_date) AND @p_action = 'Modify';
INSERT INTO ls_DataValues (dtv_data_type, dtv_matter, dtv_value, dtv_name, dtv_organisation, dtv_position, dtv_act_date, dtv_act_user)
SELECT @p_dtv_data_type, @p_dtv_matter, @p_dtv_value, @p_dtv_name, @p_dtv_organisation, @p_dtv_position, @now, @p_dtv_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_dtv_id" WHERE @p_action = 'Add';
UPDATE ls_DataValues SET dtv_data_type = @p_dtv_data_type, dtv_matter = @p_dtv_matter, dtv_value = @p_dtv_value, dtv_name = @p_dtv_name, dtv_organisation = @p_dtv_organisation, dtv_position = @p_dtv_position, dtv_act_date = @now, dtv_act_user = @p_dtv_act_user
WHERE @p_action = 'Modify' AND dtv_id = @p_dtv_id;
SELECT @now AS "@p_dtv_act_date";
