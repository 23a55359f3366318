-- Stand-in for the database procedure: saves one recurring bring-up. p_action 'Add' inserts it (a new rbu_ID
-- unless it has one above 0), 'Modify' updates it if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_rbu_act_date datetime
-- @p_rbu_act_user varchar
-- @p_rbu_details varchar
-- @p_rbu_end_da datetime
-- @p_rbu_est_time decimal
-- @p_rbu_file_ind varchar
-- @p_rbu_file_ref varchar
-- @p_rbu_freq int
-- @p_rbu_freq_ind varchar
-- @p_rbu_ID int
-- @p_rbu_last_act datetime
-- @p_rbu_nxt_act varchar
-- @p_rbu_nxt_task varchar
-- @p_rbu_officer varchar
-- @p_rbu_priority int
-- @p_rbu_review_da datetime
-- @p_rbu_start_da datetime
-- A new action date is now, to the second, and always later than the one it replaces.
SELECT max(strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'),
  ifnull((SELECT strftime('%Y-%m-%d %H:%M:%S.000', rbu_act_date, '+1 second') FROM Recurring_Bringup WHERE rbu_ID = @p_rbu_ID AND @p_action = 'Modify'), '')) AS "@now";
SELECT 'The recurring bring-up was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Recurring_Bringup WHERE rbu_ID = @p_rbu_ID AND rbu_act_date = @p_rbu_act_date);
INSERT INTO Recurring_Bringup (rbu_ID, rbu_act_date, rbu_act_user, rbu_details, rbu_end_da, rbu_est_time, rbu_file_ind,
  rbu_file_ref, rbu_freq, rbu_freq_ind, rbu_last_act, rbu_nxt_act, rbu_nxt_task, rbu_officer, rbu_priority, rbu_review_da,
  rbu_start_da)
SELECT CASE WHEN @p_rbu_ID > 0 THEN @p_rbu_ID END, @p_rbu_act_date, @p_rbu_act_user, @p_rbu_details, @p_rbu_end_da,
  @p_rbu_est_time, @p_rbu_file_ind, @p_rbu_file_ref, @p_rbu_freq, @p_rbu_freq_ind, @p_rbu_last_act, @p_rbu_nxt_act,
  @p_rbu_nxt_task, @p_rbu_officer, @p_rbu_priority, @p_rbu_review_da, @p_rbu_start_da
WHERE @p_action = 'Add';
UPDATE Recurring_Bringup SET rbu_act_date = @now, rbu_act_user = @p_rbu_act_user,
  rbu_details = @p_rbu_details, rbu_end_da = @p_rbu_end_da, rbu_est_time = @p_rbu_est_time, rbu_file_ind = @p_rbu_file_ind,
  rbu_file_ref = @p_rbu_file_ref, rbu_freq = @p_rbu_freq, rbu_freq_ind = @p_rbu_freq_ind, rbu_last_act = @p_rbu_last_act,
  rbu_nxt_act = @p_rbu_nxt_act, rbu_nxt_task = @p_rbu_nxt_task, rbu_officer = @p_rbu_officer, rbu_priority = @p_rbu_priority,
  rbu_review_da = @p_rbu_review_da, rbu_start_da = @p_rbu_start_da
WHERE @p_action = 'Modify' AND rbu_ID = @p_rbu_ID;
