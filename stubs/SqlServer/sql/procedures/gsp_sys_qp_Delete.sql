-- Stand-in for the database procedure: deletes one query (UserQuery), row p_qp_id, if its action date is still
-- p_qp_act_date (error 50000 if not, or if the row does not exist).
-- @p_action varchar
-- @p_qp_act_date datetime
-- @p_qp_act_user varchar
-- @p_qp_id int
SELECT 'The query was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM UserQuery WHERE qp_id = @p_qp_id AND qp_act_date IS @p_qp_act_date);
DELETE FROM UserQuery WHERE qp_id = @p_qp_id;
