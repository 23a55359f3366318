-- Stand-in for the database procedure: saves one status history entry. p_action 'Add' inserts it; 'Modify'
-- updates it if its action date is still the one read (error 50000 if not, or if it no longer exists). Both
-- stamp a new action date.
-- @p_action varchar
-- @p_msh_id int
-- @p_msh_file_ind varchar
-- @p_msh_file_no int
-- @p_msh_status varchar
-- @p_msh_start_date datetime
-- @p_msh_end_date datetime
-- @p_msh_act_date datetime
-- @p_msh_act_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The status history entry was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Matter_Status_History WHERE msh_id = @p_msh_id AND (@p_msh_act_date IS NULL OR msh_act_date = @p_msh_act_date));
INSERT INTO Matter_Status_History (msh_act_date, msh_act_user, msh_file_ind, msh_file_no, msh_status,
  msh_start_date, msh_end_date)
SELECT @now, @p_msh_act_user, @p_msh_file_ind, @p_msh_file_no, @p_msh_status, @p_msh_start_date,
  @p_msh_end_date WHERE @p_action = 'Add';
UPDATE Matter_Status_History SET msh_act_date = @now, msh_act_user = @p_msh_act_user,
  msh_file_ind = @p_msh_file_ind, msh_file_no = @p_msh_file_no, msh_status = @p_msh_status,
  msh_start_date = @p_msh_start_date, msh_end_date = @p_msh_end_date
WHERE @p_action = 'Modify' AND msh_id = @p_msh_id;
