-- Stand-in for the database procedure: one task of an event of a template.
-- @p_met_type varchar
-- @p_met_event varchar
-- @p_met_task varchar
SELECT * FROM Matter_Event_Tasks WHERE met_type = @p_met_type AND met_event = @p_met_event AND met_task = @p_met_task;
