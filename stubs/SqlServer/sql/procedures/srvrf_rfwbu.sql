-- Stand-in for the database procedure: posts the work on request w_rf_request_no to its matter (error 50000 for
-- an unknown request or one without a matter): a time line (type T) of w_mct_exp_type1, w_mct_units1 and
-- w_mct_amount1 with its cost w_mct_act_cost1 and work value w_mct_work_value, and a disbursement line (type D) of
-- w_mct_exp_type2, w_mct_units2 and w_mct_amount2, each only when its expense type is given, dated w_mct_date on
-- journal w_mct_jrnl_no; the request takes chargeable code w_rf_chargeable and adds both amounts to its cost.
-- @w_login_user varchar
-- @w_rf_request_no int
-- @w_mct_exp_type1 varchar
-- @w_mct_exp_type2 varchar
-- @w_mct_units1 decimal
-- @w_mct_units2 decimal
-- @w_mct_amount1 decimal
-- @w_mct_amount2 decimal
-- @w_mct_act_cost1 decimal
-- @w_mct_date datetime
-- @w_mct_work_value decimal
-- @w_mct_jrnl_no varchar
-- @w_rf_chargeable varchar
SELECT 'Request ' || @w_rf_request_no || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Request_Fault WHERE rf_request_no = @w_rf_request_no);
SELECT 'Request ' || @w_rf_request_no || ' has no matter to post its costs to.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Request_Fault JOIN Matter ON cma_matter = rf_matter WHERE rf_request_no = @w_rf_request_no);
SELECT rf_matter AS "@matter", strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now" FROM Request_Fault WHERE rf_request_no = @w_rf_request_no;
INSERT INTO Cost_History (mc_matter, mc_tr_type, mc_exp_type, mc_units, mc_amount, mc_act_cost, mc_work_value, mc_date, mc_jrnl_no, mc_nar, mc_ppl,
  mc_ref_no, mc_sys, mc_act_date, mc_act_user)
SELECT @matter, 'T', @w_mct_exp_type1, @w_mct_units1, @w_mct_amount1, @w_mct_act_cost1, @w_mct_work_value, @w_mct_date, @w_mct_jrnl_no,
  'Request ' || @w_rf_request_no, @w_login_user, CAST(@w_rf_request_no AS varchar), 'RF', @now, @w_login_user
WHERE COALESCE(@w_mct_exp_type1, '') <> ''
UNION ALL
SELECT @matter, 'D', @w_mct_exp_type2, @w_mct_units2, @w_mct_amount2, @w_mct_amount2, @w_mct_amount2, @w_mct_date, @w_mct_jrnl_no,
  'Request ' || @w_rf_request_no, @w_login_user, CAST(@w_rf_request_no AS varchar), 'RF', @now, @w_login_user
WHERE COALESCE(@w_mct_exp_type2, '') <> '';
UPDATE Request_Fault SET rf_chargeable = @w_rf_chargeable,
  rf_cost = COALESCE(rf_cost, 0) + CASE WHEN COALESCE(@w_mct_exp_type1, '') <> '' THEN @w_mct_amount1 ELSE 0 END
                                 + CASE WHEN COALESCE(@w_mct_exp_type2, '') <> '' THEN @w_mct_amount2 ELSE 0 END
WHERE rf_request_no = @w_rf_request_no;
