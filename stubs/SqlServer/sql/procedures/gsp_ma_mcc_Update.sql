-- Stand-in for the database procedure: saves one service component. p_action 'Add' inserts it; 'Modify' updates
-- it if its action date is still the one read (error 50000 if not, or if it no longer exists). Both stamp a new
-- action date. A new component needs its service (error 50000 if the matter has no such service).
-- @p_action varchar
-- @p_mcc_act_date datetime
-- @p_mcc_act_user varchar
-- @p_mcc_base varchar
-- @p_mcc_est_amount decimal(15,2)
-- @p_mcc_est_units decimal(15,2)
-- @p_mcc_exp_type varchar
-- @p_mcc_gst decimal(15,2)
-- @p_mcc_id int
-- @p_mcc_matter int
-- @p_mcc_par_type varchar
-- @p_mcc_rate decimal(15,2)
-- @p_mcc_remarks varchar
-- @p_mcc_service_no int
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The service component was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM MatterComponents WHERE mcc_id = @p_mcc_id AND (@p_mcc_act_date IS NULL OR mcc_act_date = @p_mcc_act_date));
SELECT 'Matter ' || @p_mcc_matter || ' has no service ' || @p_mcc_service_no || '.' AS "@error"
WHERE @p_action = 'Add' AND NOT EXISTS (SELECT 1 FROM MatterServices WHERE ms_matter = @p_mcc_matter AND ms_service_no = @p_mcc_service_no);
INSERT INTO MatterComponents (mcc_act_date, mcc_act_user, mcc_base, mcc_est_amount, mcc_est_units, mcc_exp_type,
  mcc_gst, mcc_matter, mcc_par_type, mcc_rate, mcc_remarks, mcc_service_no)
SELECT @now, @p_mcc_act_user, @p_mcc_base, @p_mcc_est_amount, @p_mcc_est_units, @p_mcc_exp_type, @p_mcc_gst,
  @p_mcc_matter, @p_mcc_par_type, @p_mcc_rate, @p_mcc_remarks, @p_mcc_service_no WHERE @p_action = 'Add';
UPDATE MatterComponents SET mcc_act_date = @now, mcc_act_user = @p_mcc_act_user, mcc_base = @p_mcc_base,
  mcc_est_amount = @p_mcc_est_amount, mcc_est_units = @p_mcc_est_units, mcc_exp_type = @p_mcc_exp_type,
  mcc_gst = @p_mcc_gst, mcc_matter = @p_mcc_matter, mcc_par_type = @p_mcc_par_type, mcc_rate = @p_mcc_rate,
  mcc_remarks = @p_mcc_remarks, mcc_service_no = @p_mcc_service_no
WHERE @p_action = 'Modify' AND mcc_id = @p_mcc_id;
