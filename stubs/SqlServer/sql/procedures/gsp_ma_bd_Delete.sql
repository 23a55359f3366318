-- Stand-in for the database procedure: deletes one benchmark detail if its action date is still the one read (no
-- date: not compared); error 50000 if not, or if it no longer exists.
-- @p_action varchar
-- @p_bd_act_date datetime
-- @p_bd_act_user varchar
-- @p_bd_id int
SELECT 'The benchmark detail was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Bench_Mark_Detail WHERE bd_id = @p_bd_id AND (@p_bd_act_date IS NULL OR bd_act_date = @p_bd_act_date));
DELETE FROM Bench_Mark_Detail WHERE bd_id = @p_bd_id;
