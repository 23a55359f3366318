-- Stand-in for the database procedure: saves one recurring charge. p_action 'Add' inserts it and returns its new
-- id; 'Modify' updates it if its action date is still the one read (error 50000 if not, or if it no longer
-- exists). Both stamp a new action date. Error 50000 too when its matter does not exist.
-- @p_action varchar
-- @p_rc_act_date datetime
-- @p_rc_act_user varchar
-- @p_rc_amount decimal(15,2)
-- @p_rc_initial_amount decimal(15,2)
-- @p_rc_final_amount decimal(15,2)
-- @p_rc_comments varchar
-- @p_rc_date_fi datetime
-- @p_rc_date_lc datetime
-- @p_rc_date_re datetime
-- @p_rc_date_st datetime
-- @p_rc_dd_ref varchar
-- @p_rc_details varchar
-- @p_rc_exp_type varchar
-- @p_rc_freq int
-- @p_rc_freq_ind varchar
-- @p_rc_id varchar OUTPUT
-- @p_rc_matter int
-- @p_rc_supplier varchar
-- @p_rc_tr_type varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The recurring charge was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Recurring_Ch WHERE rc_ID = @p_rc_id AND (@p_rc_act_date IS NULL OR rc_act_date = @p_rc_act_date));
SELECT 'Matter ' || ifnull(@p_rc_matter, '') || ' does not exist.' AS "@error"
WHERE @p_action IN ('Add', 'Modify') AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_rc_matter);
INSERT INTO Recurring_Ch (rc_act_date, rc_act_user, rc_amount, rc_initial_amount, rc_final_amount, rc_comments,
  rc_date_fi, rc_date_lc, rc_date_re, rc_date_st, rc_dd_ref, rc_details, rc_exp_type, rc_freq, rc_freq_ind,
  rc_matter, rc_supplier, rc_tr_type)
SELECT @now, @p_rc_act_user, @p_rc_amount, @p_rc_initial_amount, @p_rc_final_amount, @p_rc_comments,
  @p_rc_date_fi, @p_rc_date_lc, @p_rc_date_re, @p_rc_date_st, @p_rc_dd_ref, @p_rc_details, @p_rc_exp_type,
  @p_rc_freq, @p_rc_freq_ind, @p_rc_matter, @p_rc_supplier, @p_rc_tr_type WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_rc_id" WHERE @p_action = 'Add';
UPDATE Recurring_Ch SET rc_act_date = @now, rc_act_user = @p_rc_act_user, rc_amount = @p_rc_amount,
  rc_initial_amount = @p_rc_initial_amount, rc_final_amount = @p_rc_final_amount, rc_comments = @p_rc_comments,
  rc_date_fi = @p_rc_date_fi, rc_date_lc = @p_rc_date_lc, rc_date_re = @p_rc_date_re, rc_date_st = @p_rc_date_st,
  rc_dd_ref = @p_rc_dd_ref, rc_details = @p_rc_details, rc_exp_type = @p_rc_exp_type, rc_freq = @p_rc_freq,
  rc_freq_ind = @p_rc_freq_ind, rc_matter = @p_rc_matter, rc_supplier = @p_rc_supplier, rc_tr_type = @p_rc_tr_type
WHERE @p_action = 'Modify' AND rc_ID = @p_rc_id;
