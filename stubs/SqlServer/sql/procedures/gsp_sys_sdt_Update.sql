-- Stand-in for the database procedure: saves one service template (ServiceTemplates). p_action 'Add' inserts it,
-- any other action updates row p_sdt_id if its action date is still p_sdt_act_date (error 50000 if not); both
-- stamp the action date.
-- @p_action varchar
-- @p_sdt_act_date datetime
-- @p_sdt_act_user varchar
-- @p_sdt_base varchar
-- @p_sdt_code varchar
-- @p_sdt_est_units decimal
-- @p_sdt_exp_type varchar
-- @p_sdt_id int
-- @p_sdt_par_type varchar
-- @p_sdt_remarks varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The service template was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM ServiceTemplates WHERE sdt_ID = @p_sdt_id AND sdt_act_date IS @p_sdt_act_date);
INSERT INTO ServiceTemplates (sdt_base, sdt_code, sdt_est_units, sdt_exp_type, sdt_par_type, sdt_remarks,
  sdt_act_date)
SELECT @p_sdt_base, @p_sdt_code, @p_sdt_est_units, @p_sdt_exp_type, @p_sdt_par_type, @p_sdt_remarks, @now WHERE
  @p_action = 'Add';
UPDATE ServiceTemplates SET sdt_base = @p_sdt_base, sdt_code = @p_sdt_code, sdt_est_units = @p_sdt_est_units,
  sdt_exp_type = @p_sdt_exp_type, sdt_par_type = @p_sdt_par_type, sdt_remarks = @p_sdt_remarks, sdt_act_date = @now
WHERE @p_action <> 'Add' AND sdt_ID = @p_sdt_id;
