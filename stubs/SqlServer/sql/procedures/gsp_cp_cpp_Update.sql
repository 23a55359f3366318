-- Stand-in for the database procedure: saves one periodic payment (Per_Pay). p_action 'Add' inserts it, 'Modify'
-- updates payment p_cpp_id if its action date is still the one read (error 50000 if not); both stamp the action date.
-- @p_action varchar
-- @p_cpp_act_date datetime
-- @p_cpp_act_user varchar
-- @p_cpp_amount decimal
-- @p_cpp_bank_no varchar
-- @p_cpp_date_fi datetime
-- @p_cpp_date_lc datetime
-- @p_cpp_date_re datetime
-- @p_cpp_date_st datetime
-- @p_cpp_details varchar
-- @p_cpp_freq int
-- @p_cpp_freq_ind varchar
-- @p_cpp_gl_account varchar
-- @p_cpp_gst_flag varchar
-- @p_cpp_gst_override decimal
-- @p_cpp_id int
-- @p_cpp_pay_type varchar
-- @p_cpp_person varchar
-- @p_cpp_remarks_1 varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The periodic payment was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Per_Pay WHERE cpp_ID = @p_cpp_id AND cpp_act_date = @p_cpp_act_date);
INSERT INTO Per_Pay (cpp_act_date, cpp_act_user, cpp_amount, cpp_bank_no, cpp_date_fi, cpp_date_lc, cpp_date_re, cpp_date_st, cpp_details,
  cpp_freq, cpp_freq_ind, cpp_gl_account, cpp_gst_flag, cpp_gst_override, cpp_pay_type, cpp_person, cpp_remarks_1)
SELECT @now, @p_cpp_act_user, @p_cpp_amount, @p_cpp_bank_no, @p_cpp_date_fi, @p_cpp_date_lc, @p_cpp_date_re, @p_cpp_date_st, @p_cpp_details,
  @p_cpp_freq, @p_cpp_freq_ind, @p_cpp_gl_account, @p_cpp_gst_flag, @p_cpp_gst_override, @p_cpp_pay_type, @p_cpp_person, @p_cpp_remarks_1
WHERE @p_action = 'Add';
UPDATE Per_Pay SET cpp_act_date = @now, cpp_act_user = @p_cpp_act_user, cpp_amount = @p_cpp_amount, cpp_bank_no = @p_cpp_bank_no,
  cpp_date_fi = @p_cpp_date_fi, cpp_date_lc = @p_cpp_date_lc, cpp_date_re = @p_cpp_date_re, cpp_date_st = @p_cpp_date_st,
  cpp_details = @p_cpp_details, cpp_freq = @p_cpp_freq, cpp_freq_ind = @p_cpp_freq_ind, cpp_gl_account = @p_cpp_gl_account,
  cpp_gst_flag = @p_cpp_gst_flag, cpp_gst_override = @p_cpp_gst_override, cpp_pay_type = @p_cpp_pay_type, cpp_person = @p_cpp_person,
  cpp_remarks_1 = @p_cpp_remarks_1
WHERE @p_action = 'Modify' AND cpp_ID = @p_cpp_id;
