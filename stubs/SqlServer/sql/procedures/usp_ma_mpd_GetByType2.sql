-- Stand-in for the database procedure: the events of a template, then their tasks (two result sets).
-- @p_mpd_type varchar
SELECT * FROM Matter_Events WHERE mpd_type = @p_mpd_type ORDER BY mpd_event;
SELECT * FROM Matter_Event_Tasks WHERE met_type = @p_mpd_type ORDER BY met_event, met_task;
