-- Stand-in for the database procedure: the tasks of the events of a template.
-- @p_met_type varchar
SELECT * FROM Matter_Event_Tasks WHERE met_type = @p_met_type ORDER BY met_event, met_task;
