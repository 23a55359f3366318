-- Stand-in for the database procedure: deletes one file alert if its action date is still the one read (error
-- 50000 if not).
-- @p_action varchar
-- @p_al_act_date datetime
-- @p_al_act_user varchar
-- @p_al_id int
SELECT 'The file alert was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM FileAlerts WHERE al_id = @p_al_id AND al_act_date = @p_al_act_date);
DELETE FROM FileAlerts WHERE al_id = @p_al_id;
