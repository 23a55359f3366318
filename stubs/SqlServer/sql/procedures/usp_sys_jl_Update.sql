-- Stand-in for the database procedure: saves one run log (SqlHelper.UpdateRecords: p_ and each column of
-- JobDataSet.Job_Logs, p_jl_id in and out). 'Add' inserts it for job jl_job_id (error 50000 for an unknown job)
-- and returns its new jl_id; 'Modify' updates it if its action date is the one it was written with (error
-- 50000 if not; the scheduler's job stamps a run once, at its start, and keeps that stamp).
-- @p_action varchar
-- @p_jl_id int OUTPUT
-- @p_jl_job_id int
-- @p_jl_start datetime = NULL
-- @p_jl_end datetime = NULL
-- @p_jl_status varchar = NULL
-- @p_jl_details varchar = NULL
-- @p_jl_res_no varchar = NULL
-- @p_jl_act_date datetime = NULL
-- @p_jl_act_user varchar = NULL
SELECT 'Job ' || @p_jl_job_id || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Jobs WHERE j_id = @p_jl_job_id);
SELECT 'The job log was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Job_Logs WHERE jl_id = @p_jl_id AND jl_act_date = @p_jl_act_date);
INSERT INTO Job_Logs (jl_job_id, jl_start, jl_end, jl_status, jl_details, jl_res_no, jl_act_date, jl_act_user)
SELECT @p_jl_job_id, @p_jl_start, @p_jl_end, @p_jl_status, @p_jl_details, @p_jl_res_no, @p_jl_act_date, @p_jl_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_jl_id" WHERE @p_action = 'Add';
UPDATE Job_Logs SET jl_job_id = @p_jl_job_id, jl_start = @p_jl_start, jl_end = @p_jl_end, jl_status = @p_jl_status, jl_details = @p_jl_details,
  jl_res_no = @p_jl_res_no, jl_act_user = @p_jl_act_user
WHERE @p_action = 'Modify' AND jl_id = @p_jl_id;
