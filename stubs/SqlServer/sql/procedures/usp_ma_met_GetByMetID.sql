-- Stand-in for the database procedure: one task by its id.
-- @p_met_ID int
SELECT * FROM Matter_Event_Tasks WHERE met_ID = @p_met_ID;
