-- Stand-in for the database procedure: saves one charge rate. p_action 'Add' inserts it (a new mrc_id),
-- 'Modify' updates the rate of p_mrc_id if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_mrc_act_code varchar
-- @p_mrc_act_date datetime
-- @p_mrc_act_user varchar
-- @p_mrc_date datetime
-- @p_mrc_id int
-- @p_mrc_old_rate decimal
-- @p_mrc_old_scale_rate decimal
-- @p_mrc_rate decimal
-- @p_mrc_remarks varchar
-- @p_mrc_res_type varchar
-- @p_mrc_scale varchar
-- @p_mrc_scale_rate decimal
-- @p_mrc_unit varchar
-- @p_mrc_scale_rate_extra decimal
-- @p_mrc_old_scale_rate_extra decimal
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The charge rate was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM ChargeRates WHERE mrc_id = @p_mrc_id AND mrc_act_date = @p_mrc_act_date);
INSERT INTO ChargeRates (mrc_act_code, mrc_act_date, mrc_act_user, mrc_date, mrc_old_rate, mrc_old_scale_rate, mrc_rate, mrc_remarks,
  mrc_res_type, mrc_scale, mrc_scale_rate, mrc_unit, mrc_scale_rate_extra, mrc_old_scale_rate_extra)
SELECT @p_mrc_act_code, @now, @p_mrc_act_user, @p_mrc_date, @p_mrc_old_rate, @p_mrc_old_scale_rate, @p_mrc_rate, @p_mrc_remarks,
  @p_mrc_res_type, @p_mrc_scale, @p_mrc_scale_rate, @p_mrc_unit, @p_mrc_scale_rate_extra, @p_mrc_old_scale_rate_extra
WHERE @p_action = 'Add';
UPDATE ChargeRates SET mrc_act_code = @p_mrc_act_code, mrc_act_date = @now, mrc_act_user = @p_mrc_act_user, mrc_date = @p_mrc_date,
  mrc_old_rate = @p_mrc_old_rate, mrc_old_scale_rate = @p_mrc_old_scale_rate, mrc_rate = @p_mrc_rate, mrc_remarks = @p_mrc_remarks,
  mrc_res_type = @p_mrc_res_type, mrc_scale = @p_mrc_scale, mrc_scale_rate = @p_mrc_scale_rate, mrc_unit = @p_mrc_unit,
  mrc_scale_rate_extra = @p_mrc_scale_rate_extra, mrc_old_scale_rate_extra = @p_mrc_old_scale_rate_extra
WHERE @p_action = 'Modify' AND mrc_id = @p_mrc_id;
