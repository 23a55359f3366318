-- Stand-in for the database procedure: keeps the newest j_log_limit run logs of job p_jl_job_id for user
-- p_jl_res_no and deletes the older ones.
-- @p_jl_job_id int
-- @p_jl_res_no varchar
DELETE FROM Job_Logs WHERE jl_job_id = @p_jl_job_id AND jl_res_no IS @p_jl_res_no AND jl_id NOT IN (
  SELECT jl_id FROM Job_Logs WHERE jl_job_id = @p_jl_job_id AND jl_res_no IS @p_jl_res_no ORDER BY jl_start DESC, jl_id DESC
  LIMIT (SELECT j_log_limit FROM Jobs WHERE j_id = @p_jl_job_id));
