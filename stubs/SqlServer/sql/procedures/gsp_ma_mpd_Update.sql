-- Stand-in for the database procedure: saves one event of a template. p_action 'Add' inserts it (its code
-- new in the template), 'Modify' updates p_mpd_ID if its action date is still the one read (error 50000 if
-- not).
-- @p_action varchar
-- @p_mpd_ID int
-- @p_mpd_client_web_desc varchar
-- @p_mpd_type varchar
-- @p_mpd_event varchar
-- @p_mpd_desc varchar
-- @p_mpd_act_usr varchar
-- @p_mpd_event_flag varchar
-- @p_mpd_details7 varchar
-- @p_mpd_condition varchar
-- @p_mpd_auto_flag varchar
-- @p_mpd_act_date datetime
-- @p_mpd_nest_type varchar
-- @p_mpd_nest_event varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Event ' || @p_mpd_event || ' already exists in template ' || @p_mpd_type || '.' AS "@error"
WHERE @p_action = 'Add' AND EXISTS (SELECT 1 FROM Matter_Events WHERE mpd_type = @p_mpd_type AND mpd_event = @p_mpd_event);
SELECT 'The event was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Matter_Events WHERE mpd_ID = @p_mpd_ID AND mpd_act_date = @p_mpd_act_date);
INSERT INTO Matter_Events (mpd_client_web_desc, mpd_type, mpd_event, mpd_desc, mpd_act_usr, mpd_event_flag, mpd_details7, mpd_condition,
  mpd_auto_flag, mpd_act_date, mpd_nest_type, mpd_nest_event)
SELECT @p_mpd_client_web_desc, @p_mpd_type, @p_mpd_event, @p_mpd_desc, @p_mpd_act_usr, @p_mpd_event_flag, @p_mpd_details7, @p_mpd_condition,
  @p_mpd_auto_flag, @now, @p_mpd_nest_type, @p_mpd_nest_event
WHERE @p_action = 'Add';
UPDATE Matter_Events SET mpd_client_web_desc = @p_mpd_client_web_desc, mpd_type = @p_mpd_type, mpd_event = @p_mpd_event, mpd_desc = @p_mpd_desc,
  mpd_act_usr = @p_mpd_act_usr, mpd_event_flag = @p_mpd_event_flag, mpd_details7 = @p_mpd_details7, mpd_condition = @p_mpd_condition,
  mpd_auto_flag = @p_mpd_auto_flag, mpd_act_date = @now, mpd_nest_type = @p_mpd_nest_type, mpd_nest_event = @p_mpd_nest_event
WHERE @p_action = 'Modify' AND mpd_ID = @p_mpd_ID;
