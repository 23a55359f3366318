-- Stand-in for the database procedure: opens ('Add') or changes (any other action) a debt collection matter
-- of a client against a debtor. Adding takes p_matter as its number (0: one past the highest), enters the
-- debtor as its party DEBTOR and the amount as its opening debt ('D'); changing updates the matter and its
-- debtor. Returns the matter number. The client and debtor must exist; a changed matter must exist.
-- @p_action varchar
-- @p_client_no varchar
-- @p_debtor_no varchar
-- @p_matter int OUTPUT
-- @p_matter_re varchar
-- @p_work_type varchar
-- @p_client_ref varchar
-- @p_dd_date datetime
-- @p_amount decimal
-- @p_chg_type varchar
-- @p_est_fee decimal
-- @p_commission decimal
-- @p_dd_int_type varchar
-- @p_dd_mop varchar
-- @p_orig_deb decimal
-- @p_dd_payment_remarks varchar
-- @p_dd_notice_date datetime
-- @p_dd_freq varchar
-- @p_dd_last_pay_date datetime
-- @p_dd_repayments int
-- @p_install_amt decimal
-- @p_login_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Client ' || ifnull(@p_client_no, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @p_client_no);
SELECT 'Debtor ' || ifnull(@p_debtor_no, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @p_debtor_no);
SELECT 'Matter ' || @p_matter || ' does not exist.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_matter);
SELECT (SELECT ifnull(max(cma_matter), 0) + 1 FROM Matter) AS "@p_matter" WHERE @p_action = 'Add' AND ifnull(@p_matter, 0) = 0;
INSERT INTO Matter (cma_matter, cma_client, cma_desc, cma_work_typ, cma_client_ref, cma_dd_date, cma_chg_type, cma_est_fee, cma_commission,
  cma_dd_int_type, cma_dd_mop, cma_orig_deb, cma_dd_payment_remarks, cma_dd_notice_date, cma_dd_freq, cma_dd_last_pay_date, cma_dd_repayments,
  cma_install_amt, cma_date_op, cma_status, cma_collection, cma_act_date, cma_act_user)
SELECT @p_matter, @p_client_no, @p_matter_re, @p_work_type, @p_client_ref, @p_dd_date, @p_chg_type, @p_est_fee, @p_commission, @p_dd_int_type,
  @p_dd_mop, @p_orig_deb, @p_dd_payment_remarks, @p_dd_notice_date, @p_dd_freq, @p_dd_last_pay_date, @p_dd_repayments, @p_install_amt, @now,
  'O', 'Y', @now, @p_login_user
WHERE @p_action = 'Add';
INSERT INTO DebtHistory (mdh_act_date, mdh_act_user, mdh_amount, mdh_collection_fees, mdh_date, mdh_details, mdh_matter, mdh_type)
SELECT @now, @p_login_user, @p_amount, 0, @p_dd_date, 'Debt', @p_matter, 'D' WHERE @p_action = 'Add';
UPDATE Matter SET cma_client = @p_client_no, cma_desc = @p_matter_re, cma_work_typ = @p_work_type, cma_client_ref = @p_client_ref,
  cma_dd_date = @p_dd_date, cma_chg_type = @p_chg_type, cma_est_fee = @p_est_fee, cma_commission = @p_commission,
  cma_dd_int_type = @p_dd_int_type, cma_dd_mop = @p_dd_mop, cma_orig_deb = @p_orig_deb, cma_dd_payment_remarks = @p_dd_payment_remarks,
  cma_dd_notice_date = @p_dd_notice_date, cma_dd_freq = @p_dd_freq, cma_dd_last_pay_date = @p_dd_last_pay_date,
  cma_dd_repayments = @p_dd_repayments, cma_install_amt = @p_install_amt, cma_act_date = @now, cma_act_user = @p_login_user
WHERE @p_action <> 'Add' AND cma_matter = @p_matter;
DELETE FROM VMatterParty1 WHERE cmp_matter = @p_matter AND cmp_type = 'DEBTOR' AND cmp_person <> @p_debtor_no;
INSERT INTO VMatterParty1 (cmp_act_date, cmp_act_usr, cmp_matter, cmp_party_ind, cmp_person, cmp_remarks, cmp_type)
SELECT @now, @p_login_user, @p_matter, 'M', @p_debtor_no, '', 'DEBTOR'
WHERE NOT EXISTS (SELECT 1 FROM VMatterParty1 WHERE cmp_matter = @p_matter AND cmp_type = 'DEBTOR');
