-- Stand-in for the database procedure: the print data of the templates from p_template_from to
-- p_template_to: each event with each of its tasks (an event without tasks once).
-- @p_template_from varchar
-- @p_template_to varchar
SELECT e.mpd_type, e.mpd_event, e.mpd_desc, e.mpd_event_flag, e.mpd_auto_flag, t.met_task, t.met_desc, t.met_mandatory, t.met_script
FROM Matter_Events e LEFT JOIN Matter_Event_Tasks t ON t.met_type = e.mpd_type AND t.met_event = e.mpd_event
WHERE e.mpd_type BETWEEN @p_template_from AND @p_template_to
ORDER BY e.mpd_type, e.mpd_event, t.met_task;
