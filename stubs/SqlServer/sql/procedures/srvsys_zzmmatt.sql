-- Stand-in for the database procedure: the matter and client processing options
-- (GetMatterClientProcessingOptions), kept in Processing_Options (one row per option, group MATTER). w_action
-- 'GET' returns them as one row ('' or 0 for an option never saved), 'UPDATE' stores the values passed.
-- @w_login_user varchar
-- @w_action varchar
-- @w_matter varchar
-- @w_mprompt_list varchar
-- @w_archive varchar
-- @w_allow_closed varchar
-- @w_units varchar
-- @w_round varchar
-- @w_units_per_day varchar
-- @w_cost varchar
-- @w_disb varchar
-- @w_fid varchar
-- @w_badt varchar
-- @w_state varchar
-- @w_calc varchar
-- @w_show_all_activities varchar
-- @w_deeds varchar
-- @w_debtor varchar
-- @w_prompt_list varchar
-- @w_minimum_wip varchar
-- @w_print_trust varchar
-- @w_show_trust_credit varchar
-- @w_allow_matters varchar
-- @w_default_master varchar
-- @w_matter_estimated_fee varchar
-- @w_inc_nc varchar
-- @w_bup_filenote varchar
-- @w_exc_ac_deb_bal varchar
-- @w_check_refby varchar
-- @w_matter_mandatory_paralegal varchar
-- @w_matter_mandatory_estfees varchar
-- @w_matter_mandatory_quantum varchar
-- @w_matter_mandatory_estbilldate varchar
-- @w_duplicate_entity_check varchar
-- @w_deed_matters varchar
-- @w_entity_mandatory_classification varchar
-- @w_entity_mandatory_phone_business varchar
-- @w_entity_mandatory_email varchar
-- @w_entity_mandatory_company_no varchar
-- @w_entity_mandatory_wt_code varchar
-- @w_entity_mandatory_scale_of_charges varchar
-- @w_entity_mandatory_bill_type varchar
-- @w_entity_mandatory_gst_status varchar
-- @w_entity_mandatory_client_manager varchar
-- @w_entity_mandatory_commission_rate varchar
-- @w_entity_mandatory_mail_address varchar
-- @w_entity_mandatory_site_address varchar
-- @w_entity_mandatory_site_address_forC varchar
SELECT * FROM (SELECT ifnull(max(CASE WHEN po_name = 'w_matter' THEN po_value END), '') AS w_matter,
  ifnull(max(CASE WHEN po_name = 'w_mprompt_list' THEN po_value END), '') AS w_mprompt_list,
  ifnull(max(CASE WHEN po_name = 'w_archive' THEN po_value END), '') AS w_archive,
  ifnull(max(CASE WHEN po_name = 'w_allow_closed' THEN po_value END), '') AS w_allow_closed,
  ifnull(max(CASE WHEN po_name = 'w_units' THEN po_value END), '') AS w_units,
  ifnull(max(CASE WHEN po_name = 'w_round' THEN po_value END), '') AS w_round,
  ifnull(max(CASE WHEN po_name = 'w_units_per_day' THEN po_value END), '') AS w_units_per_day,
  ifnull(max(CASE WHEN po_name = 'w_cost' THEN po_value END), '') AS w_cost,
  ifnull(max(CASE WHEN po_name = 'w_disb' THEN po_value END), '') AS w_disb,
  ifnull(max(CASE WHEN po_name = 'w_fid' THEN po_value END), '') AS w_fid,
  ifnull(max(CASE WHEN po_name = 'w_badt' THEN po_value END), '') AS w_badt,
  ifnull(max(CASE WHEN po_name = 'w_state' THEN po_value END), '') AS w_state,
  ifnull(max(CASE WHEN po_name = 'w_calc' THEN po_value END), '') AS w_calc,
  ifnull(max(CASE WHEN po_name = 'w_show_all_activities' THEN po_value END), '') AS w_show_all_activities,
  ifnull(max(CASE WHEN po_name = 'w_deeds' THEN po_value END), '') AS w_deeds,
  ifnull(max(CASE WHEN po_name = 'w_debtor' THEN po_value END), '') AS w_debtor,
  ifnull(max(CASE WHEN po_name = 'w_prompt_list' THEN po_value END), '') AS w_prompt_list,
  ifnull(max(CASE WHEN po_name = 'w_minimum_wip' THEN po_value END), '') AS w_minimum_wip,
  ifnull(max(CASE WHEN po_name = 'w_print_trust' THEN po_value END), '') AS w_print_trust,
  ifnull(max(CASE WHEN po_name = 'w_show_trust_credit' THEN po_value END), '') AS w_show_trust_credit,
  ifnull(max(CASE WHEN po_name = 'w_allow_matters' THEN po_value END), '') AS w_allow_matters,
  ifnull(max(CASE WHEN po_name = 'w_default_master' THEN po_value END), '') AS w_default_master,
  ifnull(max(CASE WHEN po_name = 'w_matter_estimated_fee' THEN po_value END), '') AS w_matter_estimated_fee,
  ifnull(max(CASE WHEN po_name = 'w_inc_nc' THEN po_value END), '') AS w_inc_nc,
  ifnull(max(CASE WHEN po_name = 'w_bup_filenote' THEN po_value END), '') AS w_bup_filenote,
  ifnull(max(CASE WHEN po_name = 'w_exc_ac_deb_bal' THEN po_value END), '') AS w_exc_ac_deb_bal,
  ifnull(max(CASE WHEN po_name = 'w_check_refby' THEN po_value END), '') AS w_check_refby,
  ifnull(max(CASE WHEN po_name = 'w_matter_mandatory_paralegal' THEN po_value END), '') AS w_matter_mandatory_paralegal,
  ifnull(max(CASE WHEN po_name = 'w_matter_mandatory_estfees' THEN po_value END), '') AS w_matter_mandatory_estfees,
  ifnull(max(CASE WHEN po_name = 'w_matter_mandatory_quantum' THEN po_value END), '') AS w_matter_mandatory_quantum,
  ifnull(max(CASE WHEN po_name = 'w_matter_mandatory_estbilldate' THEN po_value END), '') AS w_matter_mandatory_estbilldate,
  ifnull(max(CASE WHEN po_name = 'w_duplicate_entity_check' THEN po_value END), '') AS w_duplicate_entity_check,
  ifnull(max(CASE WHEN po_name = 'w_deed_matters' THEN po_value END), '') AS w_deed_matters,
  ifnull(max(CASE WHEN po_name = 'w_entity_mandatory_classification' THEN po_value END), '') AS w_entity_mandatory_classification,
  ifnull(max(CASE WHEN po_name = 'w_entity_mandatory_phone_business' THEN po_value END), '') AS w_entity_mandatory_phone_business,
  ifnull(max(CASE WHEN po_name = 'w_entity_mandatory_email' THEN po_value END), '') AS w_entity_mandatory_email,
  ifnull(max(CASE WHEN po_name = 'w_entity_mandatory_company_no' THEN po_value END), '') AS w_entity_mandatory_company_no,
  ifnull(max(CASE WHEN po_name = 'w_entity_mandatory_wt_code' THEN po_value END), '') AS w_entity_mandatory_wt_code,
  ifnull(max(CASE WHEN po_name = 'w_entity_mandatory_scale_of_charges' THEN po_value END), '') AS w_entity_mandatory_scale_of_charges,
  ifnull(max(CASE WHEN po_name = 'w_entity_mandatory_bill_type' THEN po_value END), '') AS w_entity_mandatory_bill_type,
  ifnull(max(CASE WHEN po_name = 'w_entity_mandatory_gst_status' THEN po_value END), '') AS w_entity_mandatory_gst_status,
  ifnull(max(CASE WHEN po_name = 'w_entity_mandatory_client_manager' THEN po_value END), '') AS w_entity_mandatory_client_manager,
  ifnull(max(CASE WHEN po_name = 'w_entity_mandatory_commission_rate' THEN po_value END), '') AS w_entity_mandatory_commission_rate,
  ifnull(max(CASE WHEN po_name = 'w_entity_mandatory_mail_address' THEN po_value END), '') AS w_entity_mandatory_mail_address,
  ifnull(max(CASE WHEN po_name = 'w_entity_mandatory_site_address' THEN po_value END), '') AS w_entity_mandatory_site_address,
  ifnull(max(CASE WHEN po_name = 'w_entity_mandatory_site_address_forc' THEN po_value END), '') AS w_entity_mandatory_site_address_forc
FROM Processing_Options WHERE po_group = 'MATTER' AND po_key = '') WHERE @w_action = 'GET';
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
INSERT OR REPLACE INTO Processing_Options (po_group, po_key, po_name, po_value, po_act_user, po_act_date)
SELECT 'MATTER', '', 'w_matter', @w_matter, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_mprompt_list', @w_mprompt_list, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_archive', @w_archive, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_allow_closed', @w_allow_closed, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_units', @w_units, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_round', @w_round, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_units_per_day', @w_units_per_day, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_cost', @w_cost, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_disb', @w_disb, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_fid', @w_fid, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_badt', @w_badt, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_state', @w_state, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_calc', @w_calc, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_show_all_activities', @w_show_all_activities, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_deeds', @w_deeds, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_debtor', @w_debtor, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_prompt_list', @w_prompt_list, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_minimum_wip', @w_minimum_wip, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_print_trust', @w_print_trust, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_show_trust_credit', @w_show_trust_credit, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_allow_matters', @w_allow_matters, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_default_master', @w_default_master, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_matter_estimated_fee', @w_matter_estimated_fee, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_inc_nc', @w_inc_nc, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_bup_filenote', @w_bup_filenote, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_exc_ac_deb_bal', @w_exc_ac_deb_bal, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_check_refby', @w_check_refby, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_matter_mandatory_paralegal', @w_matter_mandatory_paralegal, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_matter_mandatory_estfees', @w_matter_mandatory_estfees, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_matter_mandatory_quantum', @w_matter_mandatory_quantum, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_matter_mandatory_estbilldate', @w_matter_mandatory_estbilldate, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_duplicate_entity_check', @w_duplicate_entity_check, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_deed_matters', @w_deed_matters, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_entity_mandatory_classification', @w_entity_mandatory_classification, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_entity_mandatory_phone_business', @w_entity_mandatory_phone_business, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_entity_mandatory_email', @w_entity_mandatory_email, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_entity_mandatory_company_no', @w_entity_mandatory_company_no, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_entity_mandatory_wt_code', @w_entity_mandatory_wt_code, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_entity_mandatory_scale_of_charges', @w_entity_mandatory_scale_of_charges, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_entity_mandatory_bill_type', @w_entity_mandatory_bill_type, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_entity_mandatory_gst_status', @w_entity_mandatory_gst_status, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_entity_mandatory_client_manager', @w_entity_mandatory_client_manager, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_entity_mandatory_commission_rate', @w_entity_mandatory_commission_rate, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_entity_mandatory_mail_address', @w_entity_mandatory_mail_address, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_entity_mandatory_site_address', @w_entity_mandatory_site_address, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MATTER', '', 'w_entity_mandatory_site_address_forc', @w_entity_mandatory_site_address_forC, @w_login_user, @now WHERE @w_action = 'UPDATE';
