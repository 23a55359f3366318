-- Stand-in for the database procedure: deletes one task if its action date is still the one read (error
-- 50000 if not).
-- @p_action varchar
-- @p_met_act_date datetime
-- @p_met_act_usr varchar
-- @p_met_id int
SELECT 'The task was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Matter_Event_Tasks WHERE met_ID = @p_met_id AND met_act_date = @p_met_act_date);
DELETE FROM Matter_Event_Tasks WHERE met_ID = @p_met_id;
