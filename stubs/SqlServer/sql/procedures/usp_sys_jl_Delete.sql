-- Stand-in for the database procedure: deletes every run log of job p_jl_job_id.
-- @p_jl_job_id int
DELETE FROM Job_Logs WHERE jl_job_id = @p_jl_job_id;
