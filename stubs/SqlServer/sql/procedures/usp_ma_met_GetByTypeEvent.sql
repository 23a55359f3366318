-- Stand-in for the database procedure: the tasks of one event of a template.
-- @p_met_type varchar
-- @p_met_event varchar
SELECT * FROM Matter_Event_Tasks WHERE met_type = @p_met_type AND met_event = @p_met_event ORDER BY met_task;
