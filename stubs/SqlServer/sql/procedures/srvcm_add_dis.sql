-- Stand-in for the database procedure: adds a disbursement (cost type 'D') to an open matter: w_mct_units2 units of
-- expense type w_mct_exp_type2 worth w_mct_amount2, from supplier w_mc_person_no, in cost journal w_mct_jrnl_no.
-- @w_login_user varchar
-- @w_mct_matter int
-- @w_mct_ppl varchar
-- @w_mct_date datetime
-- @w_mct_jrnl_no varchar
-- @w_mct_exp_type2 varchar
-- @w_mct_nar2 varchar
-- @w_mct_units2 decimal
-- @w_mct_amount2 decimal
-- @w_mc_person_no varchar
-- @w_mc_flag varchar
SELECT 'Matter ' || @w_mct_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_mct_matter);
SELECT 'Matter ' || cma_matter || ' is closed.' AS "@error" FROM Matter WHERE cma_matter = @w_mct_matter AND cma_date_cl IS NOT NULL;
INSERT INTO Cost_History (mc_act_date, mc_act_user, mc_amount, mc_act_cost, mc_date, mc_exp_type, mc_flag, mc_jrnl_no, mc_matter, mc_nar,
  mc_person_no, mc_ppl, mc_sys, mc_tr_type, mc_units, mc_binv, mc_bill_flag)
VALUES (strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @w_login_user, @w_mct_amount2, @w_mct_amount2, @w_mct_date, @w_mct_exp_type2,
  ifnull(@w_mc_flag, ''), @w_mct_jrnl_no, @w_mct_matter, @w_mct_nar2, @w_mc_person_no, @w_mct_ppl, 'CM', 'D', @w_mct_units2, '', '');
