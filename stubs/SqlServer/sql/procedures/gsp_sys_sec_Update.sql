-- Stand-in for the database procedure: saves one security record (Security). p_action 'Add' inserts it, any other
-- action updates row p_sec_id if its action date is still p_sec_act_date (error 50000 if not); both stamp the
-- action date.
-- @p_action varchar
-- @p_sec_act_date datetime
-- @p_sec_act_user varchar
-- @p_sec_enquiry varchar
-- @p_sec_id int
-- @p_sec_label varchar
-- @p_sec_program varchar
-- @p_sec_type varchar
-- @p_sec_user_id varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The security record was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Security WHERE sec_ID = @p_sec_id AND sec_act_date IS @p_sec_act_date);
INSERT INTO Security (sec_act_user, sec_enquiry, sec_label, sec_program, sec_type, sec_user_id, sec_act_date)
SELECT @p_sec_act_user, @p_sec_enquiry, @p_sec_label, @p_sec_program, @p_sec_type, @p_sec_user_id, @now WHERE
  @p_action = 'Add';
UPDATE Security SET sec_act_user = @p_sec_act_user, sec_enquiry = @p_sec_enquiry, sec_label = @p_sec_label,
  sec_program = @p_sec_program, sec_type = @p_sec_type, sec_user_id = @p_sec_user_id, sec_act_date = @now
WHERE @p_action <> 'Add' AND sec_ID = @p_sec_id;
