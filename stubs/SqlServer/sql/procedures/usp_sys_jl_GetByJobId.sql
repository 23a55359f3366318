-- Stand-in for the database procedure: the run logs of job p_jl_job_id, newest first.
-- @p_jl_job_id int
SELECT * FROM Job_Logs WHERE jl_job_id = @p_jl_job_id ORDER BY jl_start DESC, jl_id DESC;
