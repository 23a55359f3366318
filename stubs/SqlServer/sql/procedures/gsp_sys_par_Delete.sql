-- Stand-in for the database procedure: deletes one parameter (Parameters), row p_par_id, if its action date is
-- still p_par_act_date (error 50000 if not, or if the row does not exist).
-- @p_action varchar
-- @p_par_act_date datetime
-- @p_par_act_usr varchar
-- @p_par_id int
SELECT 'The parameter was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Parameters WHERE Par_ID = @p_par_id AND par_act_date IS @p_par_act_date);
DELETE FROM Parameters WHERE Par_ID = @p_par_id;
