-- Stand-in for the database procedure: the accounting options of bank w_bank (GetBankAccountingOptions; w_validate
-- and w_gen_trust are taken, not stored), kept in Processing_Options (one row per option, group BANK, key w_bank).
-- w_action 'GET' returns them as one row ('' or 0 for an option never saved), 'UPDATE' stores the values passed.
-- @w_login_user varchar
-- @w_action varchar
-- @w_validate varchar
-- @w_bank varchar
-- @w_gen_trust varchar
-- @w_type varchar
-- @w_name varchar
-- @w_number varchar
-- @w_ls_matter varchar
-- @w_cheque varchar
-- @w_receipt varchar
-- @w_balance varchar
-- @w_limit varchar
-- @w_bank_code varchar
-- @w_authority varchar
-- @w_authorityd varchar
-- @w_rec_bank varchar
-- @w_gl_bank varchar
-- @w_gl_creditor varchar
-- @w_gl_investment varchar
-- @w_gl_interest varchar
-- @w_gl_receipts varchar
-- @w_gl_payments varchar
-- @w_gl_law_society varchar
-- @w_gl_po varchar
-- @w_gl_receipts_accrual varchar
-- @w_bkff varchar
-- @w_EFT_ref varchar
-- @w_EFT_form_prompt varchar
-- @w_bank_entity varchar
SELECT * FROM (SELECT @w_bank AS w_bank,
  ifnull(max(CASE WHEN po_name = 'w_type' THEN po_value END), '') AS w_type,
  ifnull(max(CASE WHEN po_name = 'w_name' THEN po_value END), '') AS w_name,
  ifnull(max(CASE WHEN po_name = 'w_number' THEN po_value END), '') AS w_number,
  ifnull(max(CASE WHEN po_name = 'w_ls_matter' THEN po_value END), 0) AS w_ls_matter,
  ifnull(max(CASE WHEN po_name = 'w_cheque' THEN po_value END), 0) AS w_cheque,
  ifnull(max(CASE WHEN po_name = 'w_receipt' THEN po_value END), 0) AS w_receipt,
  ifnull(max(CASE WHEN po_name = 'w_balance' THEN po_value END), 0) AS w_balance,
  ifnull(max(CASE WHEN po_name = 'w_limit' THEN po_value END), 0) AS w_limit,
  ifnull(max(CASE WHEN po_name = 'w_bank_code' THEN po_value END), '') AS w_bank_code,
  ifnull(max(CASE WHEN po_name = 'w_authority' THEN po_value END), 0) AS w_authority,
  ifnull(max(CASE WHEN po_name = 'w_authorityd' THEN po_value END), 0) AS w_authorityd,
  ifnull(max(CASE WHEN po_name = 'w_rec_bank' THEN po_value END), '') AS w_rec_bank,
  ifnull(max(CASE WHEN po_name = 'w_gl_bank' THEN po_value END), '') AS w_gl_bank,
  ifnull(max(CASE WHEN po_name = 'w_gl_creditor' THEN po_value END), '') AS w_gl_creditor,
  ifnull(max(CASE WHEN po_name = 'w_gl_investment' THEN po_value END), '') AS w_gl_investment,
  ifnull(max(CASE WHEN po_name = 'w_gl_interest' THEN po_value END), '') AS w_gl_interest,
  ifnull(max(CASE WHEN po_name = 'w_gl_receipts' THEN po_value END), '') AS w_gl_receipts,
  ifnull(max(CASE WHEN po_name = 'w_gl_payments' THEN po_value END), '') AS w_gl_payments,
  ifnull(max(CASE WHEN po_name = 'w_gl_law_society' THEN po_value END), '') AS w_gl_law_society,
  ifnull(max(CASE WHEN po_name = 'w_gl_po' THEN po_value END), '') AS w_gl_po,
  ifnull(max(CASE WHEN po_name = 'w_gl_receipts_accrual' THEN po_value END), '') AS w_gl_receipts_accrual,
  ifnull(max(CASE WHEN po_name = 'w_bkff' THEN po_value END), '') AS w_bkff,
  ifnull(max(CASE WHEN po_name = 'w_eft_ref' THEN po_value END), 0) AS w_eft_ref,
  ifnull(max(CASE WHEN po_name = 'w_eft_form_prompt' THEN po_value END), 0) AS w_eft_form_prompt,
  ifnull(max(CASE WHEN po_name = 'w_bank_entity' THEN po_value END), '') AS w_bank_entity
FROM Processing_Options WHERE po_group = 'BANK' AND po_key = @w_bank) WHERE @w_action = 'GET';
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
INSERT OR REPLACE INTO Processing_Options (po_group, po_key, po_name, po_value, po_act_user, po_act_date)
SELECT 'BANK', @w_bank, 'w_type', @w_type, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_name', @w_name, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_number', @w_number, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_ls_matter', @w_ls_matter, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_cheque', @w_cheque, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_receipt', @w_receipt, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_balance', @w_balance, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_limit', @w_limit, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_bank_code', @w_bank_code, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_authority', @w_authority, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_authorityd', @w_authorityd, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_rec_bank', @w_rec_bank, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_gl_bank', @w_gl_bank, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_gl_creditor', @w_gl_creditor, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_gl_investment', @w_gl_investment, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_gl_interest', @w_gl_interest, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_gl_receipts', @w_gl_receipts, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_gl_payments', @w_gl_payments, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_gl_law_society', @w_gl_law_society, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_gl_po', @w_gl_po, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_gl_receipts_accrual', @w_gl_receipts_accrual, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_bkff', @w_bkff, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_eft_ref', @w_EFT_ref, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_eft_form_prompt', @w_EFT_form_prompt, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'BANK', @w_bank, 'w_bank_entity', @w_bank_entity, @w_login_user, @now WHERE @w_action = 'UPDATE';
