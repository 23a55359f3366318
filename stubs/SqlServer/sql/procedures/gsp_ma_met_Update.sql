-- Stand-in for the database procedure: saves one task of an event. p_action 'Add' inserts it (the event must
-- exist) and returns its id, 'Modify' updates p_met_ID if its action date is still the one read (error 50000
-- if not); both return the new action date.
-- @p_action varchar
-- @p_met_ID int OUTPUT
-- @p_met_client_web_desc varchar
-- @p_met_type varchar
-- @p_met_desc varchar
-- @p_met_act_usr varchar
-- @p_met_task varchar
-- @p_met_script varchar
-- @p_met_mandatory varchar
-- @p_met_auto_flag varchar
-- @p_met_event varchar
-- @p_met_act_date datetime OUTPUT
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Event ' || @p_met_event || ' does not exist in template ' || @p_met_type || '.' AS "@error"
WHERE @p_action = 'Add' AND NOT EXISTS (SELECT 1 FROM Matter_Events WHERE mpd_type = @p_met_type AND mpd_event = @p_met_event);
SELECT 'The task was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Matter_Event_Tasks WHERE met_ID = @p_met_ID AND met_act_date = @p_met_act_date);
INSERT INTO Matter_Event_Tasks (met_client_web_desc, met_type, met_desc, met_act_usr, met_task, met_script, met_mandatory, met_auto_flag,
  met_event, met_act_date)
SELECT @p_met_client_web_desc, @p_met_type, @p_met_desc, @p_met_act_usr, @p_met_task, @p_met_script, @p_met_mandatory, @p_met_auto_flag,
  @p_met_event, @now
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_met_ID" WHERE @p_action = 'Add';
UPDATE Matter_Event_Tasks SET met_client_web_desc = @p_met_client_web_desc, met_type = @p_met_type, met_desc = @p_met_desc,
  met_act_usr = @p_met_act_usr, met_task = @p_met_task, met_script = @p_met_script, met_mandatory = @p_met_mandatory,
  met_auto_flag = @p_met_auto_flag, met_event = @p_met_event, met_act_date = @now
WHERE @p_action = 'Modify' AND met_ID = @p_met_ID;
SELECT @now AS "@p_met_act_date";
