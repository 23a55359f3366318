-- Stand-in for the database procedure: saves one checklist entry of a file and records the save in its
-- history. p_action 'Add' inserts it, 'Modify' updates p_mcl_ID if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_mcl_ID int
-- @p_mcl_file_ind varchar
-- @p_mcl_matter int
-- @p_mcl_type varchar
-- @p_mcl_event varchar
-- @p_mcl_task varchar
-- @p_mcl_done varchar
-- @p_mcl_act_date datetime
-- @p_mcl_act_user varchar
-- @p_mcl_client_web_remarks varchar
-- @p_mcl_remarks varchar
-- @p_mcl_fees decimal
-- @p_mcl_disb decimal
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The checklist entry was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Matter_Check_List WHERE mcl_ID = @p_mcl_ID AND mcl_act_date = @p_mcl_act_date);
INSERT INTO Matter_Check_List (mcl_file_ind, mcl_matter, mcl_type, mcl_event, mcl_task, mcl_done, mcl_act_date, mcl_act_user,
  mcl_client_web_remarks, mcl_remarks, mcl_fees, mcl_disb)
SELECT @p_mcl_file_ind, @p_mcl_matter, @p_mcl_type, @p_mcl_event, @p_mcl_task, @p_mcl_done, @now, @p_mcl_act_user,
  @p_mcl_client_web_remarks, @p_mcl_remarks, @p_mcl_fees, @p_mcl_disb
WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_mcl_ID" WHERE @p_action = 'Add';
UPDATE Matter_Check_List SET mcl_file_ind = @p_mcl_file_ind, mcl_matter = @p_mcl_matter, mcl_type = @p_mcl_type, mcl_event = @p_mcl_event,
  mcl_task = @p_mcl_task, mcl_done = @p_mcl_done, mcl_act_date = @now, mcl_act_user = @p_mcl_act_user,
  mcl_client_web_remarks = @p_mcl_client_web_remarks, mcl_remarks = @p_mcl_remarks, mcl_fees = @p_mcl_fees, mcl_disb = @p_mcl_disb
WHERE @p_action = 'Modify' AND mcl_ID = @p_mcl_ID;
INSERT INTO Matter_Check_List_His (clh_mcl_ID, clh_file_ind, clh_matter, clh_type, clh_event, clh_task, clh_done, clh_remarks, clh_act_date,
  clh_act_user)
SELECT mcl_ID, mcl_file_ind, mcl_matter, mcl_type, mcl_event, mcl_task, mcl_done, mcl_remarks, mcl_act_date, mcl_act_user
FROM Matter_Check_List WHERE mcl_ID = @p_mcl_ID;
