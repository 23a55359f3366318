-- Stand-in for the database procedure: the accounting processing options
-- (ParametersManager.GetAccountingProcessingOptions), kept in Processing_Options (one row per option, group ACCT).
-- w_action 'GET' returns them as one row ('' or 0 for an option never saved), 'UPDATE' stores the values passed.
-- @w_login_user varchar
-- @w_action varchar
-- @w_flag_creditors varchar
-- @w_flag_prevent varchar
-- @w_flag_prompt varchar
-- @w_flag_verify_rec varchar
-- @w_flag_verify_chq varchar
-- @w_gl_assets varchar
-- @w_gl_cost varchar
-- @w_gl_debtors varchar
-- @w_gl_investments varchar
-- @w_gl_payroll varchar
-- @w_gl_wip varchar
-- @w_gl_receipts varchar
-- @w_gl_accts_payable varchar
-- @w_one_sided_gl varchar
-- @w_one_sided_trust varchar
-- @w_period varchar
-- @w_postings varchar
-- @w_this_period varchar
-- @w_ybd_date varchar
-- @w_level varchar
-- @w_cost_type varchar
-- @w_allow_rec_no varchar
-- @w_bill_ads_and_creditors varchar
-- @w_tt_method varchar
-- @w_flag_ccsurchg varchar
-- @w_trust_journal_overdraw varchar
SELECT * FROM (SELECT ifnull(max(CASE WHEN po_name = 'w_flag_creditors' THEN po_value END), '') AS w_flag_creditors,
  ifnull(max(CASE WHEN po_name = 'w_flag_prevent' THEN po_value END), '') AS w_flag_prevent,
  ifnull(max(CASE WHEN po_name = 'w_flag_prompt' THEN po_value END), '') AS w_flag_prompt,
  ifnull(max(CASE WHEN po_name = 'w_flag_verify_rec' THEN po_value END), '') AS w_flag_verify_rec,
  ifnull(max(CASE WHEN po_name = 'w_flag_verify_chq' THEN po_value END), '') AS w_flag_verify_chq,
  ifnull(max(CASE WHEN po_name = 'w_gl_assets' THEN po_value END), '') AS w_gl_assets,
  ifnull(max(CASE WHEN po_name = 'w_gl_cost' THEN po_value END), '') AS w_gl_cost,
  ifnull(max(CASE WHEN po_name = 'w_gl_debtors' THEN po_value END), '') AS w_gl_debtors,
  ifnull(max(CASE WHEN po_name = 'w_gl_investments' THEN po_value END), '') AS w_gl_investments,
  ifnull(max(CASE WHEN po_name = 'w_gl_payroll' THEN po_value END), '') AS w_gl_payroll,
  ifnull(max(CASE WHEN po_name = 'w_gl_wip' THEN po_value END), '') AS w_gl_wip,
  ifnull(max(CASE WHEN po_name = 'w_gl_receipts' THEN po_value END), '') AS w_gl_receipts,
  ifnull(max(CASE WHEN po_name = 'w_gl_accts_payable' THEN po_value END), '') AS w_gl_accts_payable,
  ifnull(max(CASE WHEN po_name = 'w_one_sided_gl' THEN po_value END), '') AS w_one_sided_gl,
  ifnull(max(CASE WHEN po_name = 'w_one_sided_trust' THEN po_value END), '') AS w_one_sided_trust,
  ifnull(max(CASE WHEN po_name = 'w_period' THEN po_value END), '') AS w_period,
  ifnull(max(CASE WHEN po_name = 'w_postings' THEN po_value END), '') AS w_postings,
  ifnull(max(CASE WHEN po_name = 'w_this_period' THEN po_value END), '') AS w_this_period,
  ifnull(max(CASE WHEN po_name = 'w_ybd_date' THEN po_value END), '') AS w_ybd_date,
  ifnull(max(CASE WHEN po_name = 'w_level' THEN po_value END), '') AS w_level,
  ifnull(max(CASE WHEN po_name = 'w_cost_type' THEN po_value END), '') AS w_cost_type,
  ifnull(max(CASE WHEN po_name = 'w_allow_rec_no' THEN po_value END), '') AS w_allow_rec_no,
  ifnull(max(CASE WHEN po_name = 'w_bill_ads_and_creditors' THEN po_value END), '') AS w_bill_ads_and_creditors,
  ifnull(max(CASE WHEN po_name = 'w_tt_method' THEN po_value END), '') AS w_tt_method,
  ifnull(max(CASE WHEN po_name = 'w_flag_ccsurchg' THEN po_value END), '') AS w_flag_ccsurchg,
  ifnull(max(CASE WHEN po_name = 'w_trust_journal_overdraw' THEN po_value END), '') AS w_trust_journal_overdraw
FROM Processing_Options WHERE po_group = 'ACCT' AND po_key = '') WHERE @w_action = 'GET';
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
INSERT OR REPLACE INTO Processing_Options (po_group, po_key, po_name, po_value, po_act_user, po_act_date)
SELECT 'ACCT', '', 'w_flag_creditors', @w_flag_creditors, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_flag_prevent', @w_flag_prevent, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_flag_prompt', @w_flag_prompt, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_flag_verify_rec', @w_flag_verify_rec, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_flag_verify_chq', @w_flag_verify_chq, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_gl_assets', @w_gl_assets, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_gl_cost', @w_gl_cost, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_gl_debtors', @w_gl_debtors, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_gl_investments', @w_gl_investments, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_gl_payroll', @w_gl_payroll, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_gl_wip', @w_gl_wip, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_gl_receipts', @w_gl_receipts, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_gl_accts_payable', @w_gl_accts_payable, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_one_sided_gl', @w_one_sided_gl, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_one_sided_trust', @w_one_sided_trust, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_period', @w_period, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_postings', @w_postings, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_this_period', @w_this_period, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_ybd_date', @w_ybd_date, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_level', @w_level, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_cost_type', @w_cost_type, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_allow_rec_no', @w_allow_rec_no, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_bill_ads_and_creditors', @w_bill_ads_and_creditors, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_tt_method', @w_tt_method, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_flag_ccsurchg', @w_flag_ccsurchg, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'ACCT', '', 'w_trust_journal_overdraw', @w_trust_journal_overdraw, @w_login_user, @now WHERE @w_action = 'UPDATE';
