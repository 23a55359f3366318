-- Stand-in for the database procedure: the active jobs that scheduler p_j_source runs for user p_user_id (jobs
-- of no one user, and that user's), by id, each with w_last_run, the start of its latest run logged for that
-- user (part 004's JobSchedule.LastRun; empty before its first run).
-- @p_j_source varchar
-- @p_user_id varchar = NULL
SELECT j.*, l.jl_start AS w_last_run
FROM Jobs j
LEFT JOIN Job_Logs l ON l.jl_id = (SELECT jl_id FROM Job_Logs WHERE jl_job_id = j.j_id AND jl_res_no IS @p_user_id ORDER BY jl_start DESC, jl_id DESC LIMIT 1)
WHERE j.j_source = @p_j_source AND j.j_active = 'Y' AND (COALESCE(j.j_res_no, '') = '' OR j.j_res_no = @p_user_id)
ORDER BY j.j_id;
