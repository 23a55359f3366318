-- Stand-in for the database procedure: saves one new-client enquiry. p_action 'Add' inserts it under its
-- enquiry number (which must be new), any other action updates the enquiry p_nce_id if its action date is still
-- the one read (error 50000 if not); both return the new action date.
-- @p_action varchar
-- @p_nce_act_date datetime OUTPUT
-- @p_nce_act_user varchar
-- @p_nce_author varchar
-- @p_nce_decline_remarks varchar
-- @p_nce_details varchar
-- @p_nce_enq_inj_party varchar
-- @p_nce_enq_no int
-- @p_nce_est_fees decimal
-- @p_nce_first_names varchar
-- @p_nce_id int
-- @p_nce_interview_remarks varchar
-- @p_nce_post_code varchar
-- @p_nce_proceed varchar
-- @p_nce_refer_code varchar
-- @p_nce_refer_remarks varchar
-- @p_nce_refer_type varchar
-- @p_nce_referred_to varchar
-- @p_nce_status varchar
-- @p_nce_status_date datetime
-- @p_nce_suburb varchar
-- @p_nce_surname varchar
-- @p_nce_title varchar
-- @p_nce_type varchar
-- @p_nce_work_unit varchar
-- @p_nce_appointment_id varchar
-- @p_nce_appointment_calendar varchar
-- @p_nce_wit varchar
-- @p_nce_street_address varchar
-- @p_nce_street_address_extra_info varchar
-- @p_nce_country_code varchar
-- @p_nce_country varchar
-- @p_nce_gender varchar
-- @p_nce_state varchar
-- @p_nce_email varchar
-- @p_nce_phone_number varchar
-- @p_nce_mobile_phone_number varchar
-- @p_nce_client varchar
-- @p_nce_interview_assigned varchar
-- @p_nce_interview_date datetime
-- @p_nce_matter int
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Enquiry ' || @p_nce_enq_no || ' already exists.' AS "@error"
WHERE @p_action = 'Add' AND EXISTS (SELECT 1 FROM NewClient WHERE nce_enq_no = @p_nce_enq_no);
SELECT 'The enquiry was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM NewClient WHERE nce_id = @p_nce_id AND nce_act_date = @p_nce_act_date);
INSERT INTO NewClient (nce_act_date, nce_act_user, nce_author, nce_decline_remarks, nce_details, nce_enq_inj_party, nce_enq_no, nce_est_fees,
  nce_first_names, nce_ins_date, nce_ins_user, nce_interview_remarks, nce_post_code, nce_proceed, nce_refer_code, nce_refer_remarks,
  nce_refer_type, nce_referred_to, nce_status, nce_status_date, nce_suburb, nce_surname, nce_title, nce_type, nce_work_unit,
  nce_appointment_id, nce_appointment_calendar, nce_wit, nce_street_address, nce_street_address_extra_info, nce_country_code, nce_country,
  nce_gender, nce_state, nce_email, nce_phone_number, nce_mobile_phone_number, nce_client, nce_interview_assigned, nce_interview_date,
  nce_matter)
SELECT @now, @p_nce_act_user, @p_nce_author, @p_nce_decline_remarks, @p_nce_details, @p_nce_enq_inj_party, @p_nce_enq_no, @p_nce_est_fees,
  @p_nce_first_names, @now, @p_nce_act_user, @p_nce_interview_remarks, @p_nce_post_code, @p_nce_proceed, @p_nce_refer_code,
  @p_nce_refer_remarks, @p_nce_refer_type, @p_nce_referred_to, @p_nce_status, @p_nce_status_date, @p_nce_suburb, @p_nce_surname,
  @p_nce_title, @p_nce_type, @p_nce_work_unit, @p_nce_appointment_id, @p_nce_appointment_calendar, @p_nce_wit, @p_nce_street_address,
  @p_nce_street_address_extra_info, @p_nce_country_code, @p_nce_country, @p_nce_gender, @p_nce_state, @p_nce_email, @p_nce_phone_number,
  @p_nce_mobile_phone_number, @p_nce_client, @p_nce_interview_assigned, @p_nce_interview_date, @p_nce_matter
WHERE @p_action = 'Add';
UPDATE NewClient SET nce_act_date = @now, nce_act_user = @p_nce_act_user, nce_author = @p_nce_author, nce_decline_remarks = @p_nce_decline_remarks,
  nce_details = @p_nce_details, nce_enq_inj_party = @p_nce_enq_inj_party, nce_enq_no = @p_nce_enq_no, nce_est_fees = @p_nce_est_fees,
  nce_first_names = @p_nce_first_names, nce_interview_remarks = @p_nce_interview_remarks, nce_post_code = @p_nce_post_code,
  nce_proceed = @p_nce_proceed, nce_refer_code = @p_nce_refer_code, nce_refer_remarks = @p_nce_refer_remarks,
  nce_refer_type = @p_nce_refer_type, nce_referred_to = @p_nce_referred_to, nce_status = @p_nce_status,
  nce_status_date = @p_nce_status_date, nce_suburb = @p_nce_suburb, nce_surname = @p_nce_surname, nce_title = @p_nce_title,
  nce_type = @p_nce_type, nce_work_unit = @p_nce_work_unit, nce_appointment_id = @p_nce_appointment_id,
  nce_appointment_calendar = @p_nce_appointment_calendar, nce_wit = @p_nce_wit, nce_street_address = @p_nce_street_address,
  nce_street_address_extra_info = @p_nce_street_address_extra_info, nce_country_code = @p_nce_country_code, nce_country = @p_nce_country,
  nce_gender = @p_nce_gender, nce_state = @p_nce_state, nce_email = @p_nce_email, nce_phone_number = @p_nce_phone_number,
  nce_mobile_phone_number = @p_nce_mobile_phone_number, nce_client = @p_nce_client, nce_interview_assigned = @p_nce_interview_assigned,
  nce_interview_date = @p_nce_interview_date, nce_matter = @p_nce_matter
WHERE @p_action <> 'Add' AND nce_id = @p_nce_id;
SELECT @now AS "@p_nce_act_date";
