-- Stand-in for the database procedure: saves one job row (SqlHelper.UpdateRecords: p_ and each column of the
-- table, p_j_id in and out; a JobDataSet.Jobs row of its own lacks the source, active, user and action
-- columns). 'Add' inserts it and returns its new j_id; 'Modify' updates it if its action date is still the
-- one read (error 50000 if not). A job without class name or start fails (NULL into NOT NULL); no details are
-- saved as '' and no run-on-startup flag as 'N' (JobSchedulerManager reads both as they are).
-- @p_action varchar
-- @p_j_id int OUTPUT
-- @p_j_class_name varchar
-- @p_j_days_of_week varchar = NULL
-- @p_j_details varchar = NULL
-- @p_j_end datetime = NULL
-- @p_j_interval_seconds int = NULL
-- @p_j_log_limit int = 10
-- @p_j_run_on_startup varchar = 'N'
-- @p_j_start datetime
-- @p_j_time_of_day datetime = NULL
-- @p_j_source varchar = NULL
-- @p_j_active varchar = 'Y'
-- @p_j_res_no varchar = NULL
-- @p_j_act_date datetime = NULL
-- @p_j_act_user varchar = NULL
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The job was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Jobs WHERE j_id = @p_j_id AND j_act_date = @p_j_act_date);
INSERT INTO Jobs (j_class_name, j_days_of_week, j_details, j_end, j_interval_seconds, j_log_limit, j_run_on_startup, j_start, j_time_of_day,
  j_source, j_active, j_res_no, j_act_date, j_act_user)
SELECT @p_j_class_name, @p_j_days_of_week, COALESCE(@p_j_details, ''), @p_j_end, @p_j_interval_seconds, COALESCE(@p_j_log_limit, 10), COALESCE(@p_j_run_on_startup, 'N'), @p_j_start,
  @p_j_time_of_day, @p_j_source, COALESCE(@p_j_active, 'Y'), @p_j_res_no, @now, @p_j_act_user
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_j_id" WHERE @p_action = 'Add';
UPDATE Jobs SET j_class_name = @p_j_class_name, j_days_of_week = @p_j_days_of_week, j_details = COALESCE(@p_j_details, ''), j_end = @p_j_end,
  j_interval_seconds = @p_j_interval_seconds, j_log_limit = COALESCE(@p_j_log_limit, 10), j_run_on_startup = COALESCE(@p_j_run_on_startup, 'N'), j_start = @p_j_start,
  j_time_of_day = @p_j_time_of_day, j_source = @p_j_source, j_active = COALESCE(@p_j_active, 'Y'), j_res_no = @p_j_res_no, j_act_date = @now,
  j_act_user = @p_j_act_user
WHERE @p_action = 'Modify' AND j_id = @p_j_id;
