-- Stand-in for the database procedure: deletes one employee history entry if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_eh_act_date datetime
-- @p_eh_act_usr varchar
-- @p_eh_id int
SELECT 'The employee history was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM EmployeeHistory WHERE eh_ID = @p_eh_id AND eh_act_date = @p_eh_act_date);
DELETE FROM EmployeeHistory WHERE eh_ID = @p_eh_id;
