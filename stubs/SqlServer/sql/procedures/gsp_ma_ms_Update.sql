-- Stand-in for the database procedure: saves one matter service. p_action 'Add' inserts it; 'Modify' updates it
-- if its action date is still the one read (error 50000 if not, or if it no longer exists). Both stamp a new
-- action date. Error 50000 too when its matter does not exist; a service number is unique within its matter.
-- @p_action varchar
-- @p_ms_act_date datetime
-- @p_ms_act_user varchar
-- @p_ms_code varchar
-- @p_ms_completed datetime
-- @p_ms_cst_dis decimal(15,2)
-- @p_ms_cst_fee decimal(15,2)
-- @p_ms_date datetime
-- @p_ms_details varchar
-- @p_ms_est_completed datetime
-- @p_ms_est_dis decimal(15,2)
-- @p_ms_est_fee decimal(15,2)
-- @p_ms_grant_bal decimal(15,2)
-- @p_ms_id int
-- @p_ms_lawyer varchar
-- @p_ms_matter int
-- @p_ms_service_no int
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The matter service was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM MatterServices WHERE ms_id = @p_ms_id AND (@p_ms_act_date IS NULL OR ms_act_date = @p_ms_act_date));
SELECT 'Matter ' || ifnull(@p_ms_matter, '') || ' does not exist.' AS "@error"
WHERE @p_action IN ('Add', 'Modify') AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_ms_matter);
INSERT INTO MatterServices (ms_act_date, ms_act_user, ms_code, ms_completed, ms_cst_dis, ms_cst_fee, ms_date,
  ms_details, ms_est_completed, ms_est_dis, ms_est_fee, ms_grant_bal, ms_lawyer, ms_matter, ms_service_no)
SELECT @now, @p_ms_act_user, @p_ms_code, @p_ms_completed, @p_ms_cst_dis, @p_ms_cst_fee, @p_ms_date,
  @p_ms_details, @p_ms_est_completed, @p_ms_est_dis, @p_ms_est_fee, @p_ms_grant_bal, @p_ms_lawyer, @p_ms_matter,
  @p_ms_service_no WHERE @p_action = 'Add';
UPDATE MatterServices SET ms_act_date = @now, ms_act_user = @p_ms_act_user, ms_code = @p_ms_code,
  ms_completed = @p_ms_completed, ms_cst_dis = @p_ms_cst_dis, ms_cst_fee = @p_ms_cst_fee, ms_date = @p_ms_date,
  ms_details = @p_ms_details, ms_est_completed = @p_ms_est_completed, ms_est_dis = @p_ms_est_dis,
  ms_est_fee = @p_ms_est_fee, ms_grant_bal = @p_ms_grant_bal, ms_lawyer = @p_ms_lawyer, ms_matter = @p_ms_matter,
  ms_service_no = @p_ms_service_no
WHERE @p_action = 'Modify' AND ms_id = @p_ms_id;
