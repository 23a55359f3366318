-- Stand-in for the database procedure: deletes one job and its logs if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_j_act_date datetime
-- @p_j_act_user varchar
-- @p_j_id int
SELECT 'The job was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Jobs WHERE j_id = @p_j_id AND j_act_date = @p_j_act_date);
DELETE FROM Job_Logs WHERE jl_job_id = @p_j_id;
DELETE FROM Jobs WHERE j_id = @p_j_id;
