-- Stand-in for the database procedure: deletes one resource (Resources), row p_re_id, if its action date is still
-- p_re_act_date (error 50000 if not, or if the row does not exist).
-- @p_action varchar
-- @p_re_act_date datetime
-- @p_re_act_usr varchar
-- @p_re_id int
SELECT 'The resource was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resources WHERE re_id = @p_re_id AND re_act_date IS @p_re_act_date);
DELETE FROM Resources WHERE re_id = @p_re_id;
