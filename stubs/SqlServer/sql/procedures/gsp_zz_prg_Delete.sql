-- Stand-in for the database procedure: deletes one program (Programs), row p_prg_id, if its action date is still
-- p_prg_act_date (error 50000 if not, or if the row does not exist).
-- @p_action varchar
-- @p_prg_act_date datetime
-- @p_prg_act_user varchar
-- @p_prg_id int
SELECT 'The program was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Programs WHERE prg_ID = @p_prg_id AND prg_act_date IS @p_prg_act_date);
DELETE FROM Programs WHERE prg_ID = @p_prg_id;
