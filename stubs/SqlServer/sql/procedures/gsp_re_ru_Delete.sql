-- Stand-in for the database procedure: deletes one resource unavailability (Resource_Unavailability), row p_ru_id,
-- if its action date is still p_ru_act_date (error 50000 if not, or if the row does not exist).
-- @p_action varchar
-- @p_ru_act_date datetime
-- @p_ru_act_usr varchar
-- @p_ru_id int
SELECT 'The resource unavailability was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resource_Unavailability WHERE ru_ID = @p_ru_id AND ru_act_date IS @p_ru_act_date);
DELETE FROM Resource_Unavailability WHERE ru_ID = @p_ru_id;
