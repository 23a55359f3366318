-- Stand-in for the database procedure: deletes the layout of program p_pl_code if its action date is still
-- p_pl_act_date (error 50000 if not, or if there is none).
-- @p_action varchar
-- @p_pl_code varchar
-- @p_pl_act_date datetime
-- @p_pl_act_user varchar
SELECT 'The program layout was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ProgramLayout WHERE pl_code = @p_pl_code AND pl_act_date IS @p_pl_act_date);
DELETE FROM ProgramLayout WHERE pl_code = @p_pl_code;
