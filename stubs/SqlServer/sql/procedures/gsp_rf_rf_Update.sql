-- Stand-in for the database procedure: saves one request (RequestFaultManager: every column of
-- RequestFaultDataSet.RequestFaultSearchByNo but the wt_ lookups; the act user is the saving user). 'Add' inserts
-- it under its number p_rf_request_no (the caller takes it from sequence RF; a number taken fails as a duplicate
-- key); 'Modify' updates it if its action date is still the one read (error 50000 if not). Both set the action
-- date to now, in SQL Server's datetime steps of 1/300 s (the request workbench saves only while it differs from
-- the same date to the second, as it does on SQL Server but for one time in 300).
-- @p_action varchar
-- @p_rf_act_date datetime
-- @p_rf_act_user varchar
-- @p_rf_request_no int
-- @p_rf_action varchar
-- @p_rf_admin_notes varchar
-- @p_rf_assigned_to varchar
-- @p_rf_billed_date datetime
-- @p_rf_chargeable varchar
-- @p_rf_client varchar
-- @p_rf_client_read_flag varchar
-- @p_rf_contact varchar
-- @p_rf_cost decimal
-- @p_rf_date datetime
-- @p_rf_date_ta_approved datetime
-- @p_rf_details varchar
-- @p_rf_dev_estimate decimal
-- @p_rf_dev_high_risk varchar
-- @p_rf_dev_status varchar
-- @p_rf_developer_notes varchar
-- @p_rf_documented varchar
-- @p_rf_email_address varchar
-- @p_rf_est_date datetime
-- @p_rf_est_dis decimal
-- @p_rf_include_in_release_notes varchar
-- @p_rf_matter int
-- @p_rf_phone_no varchar
-- @p_rf_priority varchar
-- @p_rf_private varchar
-- @p_rf_read_flag varchar
-- @p_rf_release_as varchar
-- @p_rf_remarks varchar
-- @p_rf_req_by datetime
-- @p_rf_status int
-- @p_rf_status_date datetime
-- @p_rf_system varchar
-- @p_rf_taken_by varchar
-- @p_rf_type varchar
-- @p_rf_user_read_flag varchar
-- @p_rf_version varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.', 'now', 'localtime') || printf('%03d', CAST(substr(strftime('%f', 'now'), 4) AS int) * 3 / 10 * 10 / 3) AS "@now";
SELECT 'Request ' || @p_rf_request_no || ' was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Request_Fault WHERE rf_request_no = @p_rf_request_no AND rf_act_date = @p_rf_act_date);
INSERT INTO Request_Fault (rf_request_no, rf_act_date, rf_act_user, rf_action, rf_admin_notes, rf_assigned_to, rf_billed_date,
  rf_chargeable, rf_client, rf_client_read_flag, rf_contact, rf_cost, rf_date, rf_date_ta_approved, rf_details, rf_dev_estimate,
  rf_dev_high_risk, rf_dev_status, rf_developer_notes, rf_documented, rf_email_address, rf_est_date, rf_est_dis,
  rf_include_in_release_notes, rf_matter, rf_phone_no, rf_priority, rf_private, rf_read_flag, rf_release_as, rf_remarks, rf_req_by,
  rf_status, rf_status_date, rf_system, rf_taken_by, rf_type, rf_user_read_flag, rf_version)
SELECT @p_rf_request_no, @now, @p_rf_act_user, @p_rf_action, @p_rf_admin_notes, @p_rf_assigned_to, @p_rf_billed_date, @p_rf_chargeable, @p_rf_client,
  @p_rf_client_read_flag, @p_rf_contact, @p_rf_cost, @p_rf_date, @p_rf_date_ta_approved, @p_rf_details, @p_rf_dev_estimate,
  @p_rf_dev_high_risk, @p_rf_dev_status, @p_rf_developer_notes, @p_rf_documented, @p_rf_email_address, @p_rf_est_date, @p_rf_est_dis,
  @p_rf_include_in_release_notes, @p_rf_matter, @p_rf_phone_no, @p_rf_priority, @p_rf_private, @p_rf_read_flag, @p_rf_release_as,
  @p_rf_remarks, @p_rf_req_by, @p_rf_status, @p_rf_status_date, @p_rf_system, @p_rf_taken_by, @p_rf_type, @p_rf_user_read_flag,
  @p_rf_version
WHERE @p_action = 'Add';
UPDATE Request_Fault SET rf_act_date = @now, rf_act_user = @p_rf_act_user, rf_action = @p_rf_action, rf_admin_notes = @p_rf_admin_notes,
  rf_assigned_to = @p_rf_assigned_to, rf_billed_date = @p_rf_billed_date, rf_chargeable = @p_rf_chargeable, rf_client = @p_rf_client,
  rf_client_read_flag = @p_rf_client_read_flag, rf_contact = @p_rf_contact, rf_cost = @p_rf_cost, rf_date = @p_rf_date,
  rf_date_ta_approved = @p_rf_date_ta_approved, rf_details = @p_rf_details, rf_dev_estimate = @p_rf_dev_estimate,
  rf_dev_high_risk = @p_rf_dev_high_risk, rf_dev_status = @p_rf_dev_status, rf_developer_notes = @p_rf_developer_notes,
  rf_documented = @p_rf_documented, rf_email_address = @p_rf_email_address, rf_est_date = @p_rf_est_date, rf_est_dis = @p_rf_est_dis,
  rf_include_in_release_notes = @p_rf_include_in_release_notes, rf_matter = @p_rf_matter, rf_phone_no = @p_rf_phone_no,
  rf_priority = @p_rf_priority, rf_private = @p_rf_private, rf_read_flag = @p_rf_read_flag, rf_release_as = @p_rf_release_as,
  rf_remarks = @p_rf_remarks, rf_req_by = @p_rf_req_by, rf_status = @p_rf_status, rf_status_date = @p_rf_status_date,
  rf_system = @p_rf_system, rf_taken_by = @p_rf_taken_by, rf_type = @p_rf_type, rf_user_read_flag = @p_rf_user_read_flag,
  rf_version = @p_rf_version
WHERE @p_action = 'Modify' AND rf_request_no = @p_rf_request_no;
