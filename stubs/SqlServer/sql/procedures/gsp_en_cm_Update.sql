-- Stand-in for the database procedure: saves one entity (Client row). p_action 'Add' inserts it under the
-- client number and file number the caller worked out (a duplicate client number fails as the key does), with the
-- next cm_ID when none is given and the insert date and user; 'Update' writes it if its action date is still the
-- one read (error 50000 if not). Both stamp a new action date; an empty entity name becomes title, first names
-- and surname. Soundex is not kept.
-- @p_action varchar
-- @p_cm_abn varchar
-- @p_cm_acn varchar
-- @p_cm_act_date datetime
-- @p_cm_act_user varchar
-- @p_cm_address1 varchar
-- @p_cm_alert_flag varchar
-- @p_cm_alias varchar
-- @p_cm_allow_matters varchar
-- @p_cm_bus_phone varchar
-- @p_cm_bus_phone_comment varchar
-- @p_cm_bypass_overdue varchar
-- @p_cm_ch_name1 varchar
-- @p_cm_client_no varchar
-- @p_cm_commission_rate varchar
-- @p_cm_credit_limit varchar
-- @p_cm_credit_status varchar
-- @p_cm_credit_terms varchar
-- @p_cm_customer_no varchar
-- @p_cm_db_acct varchar
-- @p_cm_db_bank varchar
-- @p_cm_db_br varchar
-- @p_cm_db_name varchar
-- @p_cm_def_gl_acct varchar
-- @p_cm_dir_phone varchar
-- @p_cm_dir_phone_comment varchar
-- @p_cm_dob1 datetime
-- @p_cm_dod1 datetime
-- @p_cm_dx_no varchar
-- @p_cm_dx_town varchar
-- @p_cm_email_address varchar
-- @p_cm_email_address_comment varchar
-- @p_cm_email_address1 varchar
-- @p_cm_email_address1_comment varchar
-- @p_cm_firm_classification varchar
-- @p_cm_ext_name varchar
-- @p_cm_fax_no varchar
-- @p_cm_fax_no_comment varchar
-- @p_cm_file_no int
-- @p_cm_id int
-- @p_cm_init_name varchar
-- @p_cm_mcountry varchar
-- @p_cm_mcountry_code varchar
-- @p_cm_mobile_phone varchar
-- @p_cm_mobile_phone_comment varchar
-- @p_cm_mobile_phone1 varchar
-- @p_cm_mobile_phone1_comment varchar
-- @p_cm_mpost_code varchar
-- @p_cm_mstate varchar
-- @p_cm_mstreet_name1 varchar
-- @p_cm_mstreet_name2 varchar
-- @p_cm_msuburb varchar
-- @p_cm_name varchar
-- @p_cm_office varchar
-- @p_cm_payment_method varchar
-- @p_cm_profile7 varchar
-- @p_cm_prv_phone varchar
-- @p_cm_prv_phone_comment varchar
-- @p_cm_rcountry varchar
-- @p_cm_rcountry_code varchar
-- @p_cm_refer_by varchar
-- @p_cm_refer_type varchar
-- @p_cm_remarks varchar
-- @p_cm_retain_flag varchar
-- @p_cm_rpost_code varchar
-- @p_cm_rstate varchar
-- @p_cm_rstreet_name1 varchar
-- @p_cm_rstreet_name2 varchar
-- @p_cm_rsuburb varchar
-- @p_cm_salutatn varchar
-- @p_cm_salutatn1 varchar
-- @p_cm_salutatn2 varchar
-- @p_cm_scale varchar
-- @p_cm_scountry varchar
-- @p_cm_scountry_code varchar
-- @p_cm_sname varchar
-- @p_cm_soundex varchar
-- @p_cm_spost_code varchar
-- @p_cm_sstate varchar
-- @p_cm_sstreet_name1 varchar
-- @p_cm_sstreet_name2 varchar
-- @p_cm_ssuburb varchar
-- @p_cm_statement varchar
-- @p_cm_surname1 varchar
-- @p_cm_tax_country varchar
-- @p_cm_tax_file_no varchar
-- @p_cm_title1 varchar
-- @p_cm_type varchar
-- @p_cm_verified_date datetime
-- @p_cm_verified_user varchar
-- @p_cm_website varchar
-- @p_cm_website_comment varchar
-- @p_cm_gst_exempt varchar
-- @p_cm_rwt varchar
-- @p_cm_bill_type varchar
-- @p_cm_joint_list varchar
-- @p_cm_client_manager varchar
-- @p_cm_pref_sms varchar
-- @p_cm_pref_doc varchar
-- @p_cm_db_particulars varchar
-- @p_cm_db_analysis varchar
-- @p_cm_db_reference varchar
-- @p_cm_global_intermediary_id_no varchar
-- @p_cm_tax_country2 varchar
-- @p_cm_tax_file_no2 varchar
-- @p_cm_abn2 varchar
-- @p_cm_acn2 varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The entity was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Update' AND NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @p_cm_client_no AND cm_act_date = @p_cm_act_date);
SELECT (SELECT ifnull(max(cm_ID), 0) + 1 FROM Client) AS "@p_cm_id" WHERE @p_action = 'Add' AND ifnull(@p_cm_id, 0) = 0;
SELECT trim(replace(ifnull(@p_cm_title1, '') || ' ' || ifnull(@p_cm_ch_name1, '') || ' ' || ifnull(@p_cm_surname1, ''), '  ', ' ')) AS "@p_cm_init_name"
WHERE ifnull(@p_cm_init_name, '') = '';
INSERT INTO Client (cm_client_no, cm_ID, cm_file_no, cm_act_date, cm_act_user, cm_ins_date, cm_ins_user,
  cm_abn, cm_acn, cm_address1, cm_alert_flag, cm_alias, cm_allow_matters, cm_bus_phone, cm_bus_phone_comment,
  cm_bypass_overdue, cm_ch_name1, cm_commission_rate, cm_credit_limit, cm_credit_status, cm_credit_terms,
  cm_customer_no, cm_db_acct, cm_db_bank, cm_db_br, cm_db_name, cm_def_gl_acct, cm_dir_phone,
  cm_dir_phone_comment, cm_dob1, cm_dod1, cm_dx_no, cm_dx_town, cm_email_address, cm_email_address_comment,
  cm_email_address1, cm_email_address1_comment, cm_firm_classification, cm_ext_name, cm_fax_no,
  cm_fax_no_comment, cm_init_name, cm_mcountry, cm_mcountry_code, cm_mobile_phone, cm_mobile_phone_comment,
  cm_mobile_phone1, cm_mobile_phone1_comment, cm_mpost_code, cm_mstate, cm_mstreet_name1, cm_mstreet_name2,
  cm_msuburb, cm_name, cm_office, cm_payment_method, cm_profile7, cm_prv_phone, cm_prv_phone_comment,
  cm_rcountry, cm_rcountry_code, cm_refer_by, cm_refer_type, cm_remarks, cm_retain_flag, cm_rpost_code,
  cm_rstate, cm_rstreet_name1, cm_rstreet_name2, cm_rsuburb, cm_salutatn, cm_salutatn1, cm_salutatn2, cm_scale,
  cm_scountry, cm_scountry_code, cm_sname, cm_spost_code, cm_sstate, cm_sstreet_name1, cm_sstreet_name2,
  cm_ssuburb, cm_statement, cm_surname1, cm_tax_country, cm_tax_file_no, cm_title1, cm_type, cm_verified_date,
  cm_verified_user, cm_website, cm_website_comment, cm_gst_exempt, cm_rwt, cm_bill_type, cm_joint_list,
  cm_client_manager, cm_pref_sms, cm_pref_doc, cm_db_particulars, cm_db_analysis, cm_db_reference,
  cm_global_intermediary_id_no, cm_tax_country2, cm_tax_file_no2, cm_abn2, cm_acn2)
SELECT @p_cm_client_no, @p_cm_id, @p_cm_file_no, @now, @p_cm_act_user, @now, @p_cm_act_user,
  @p_cm_abn, @p_cm_acn, @p_cm_address1, @p_cm_alert_flag, @p_cm_alias, @p_cm_allow_matters, @p_cm_bus_phone,
  @p_cm_bus_phone_comment, @p_cm_bypass_overdue, @p_cm_ch_name1, @p_cm_commission_rate, @p_cm_credit_limit,
  @p_cm_credit_status, @p_cm_credit_terms, @p_cm_customer_no, @p_cm_db_acct, @p_cm_db_bank, @p_cm_db_br,
  @p_cm_db_name, @p_cm_def_gl_acct, @p_cm_dir_phone, @p_cm_dir_phone_comment, @p_cm_dob1, @p_cm_dod1,
  @p_cm_dx_no, @p_cm_dx_town, @p_cm_email_address, @p_cm_email_address_comment, @p_cm_email_address1,
  @p_cm_email_address1_comment, @p_cm_firm_classification, @p_cm_ext_name, @p_cm_fax_no, @p_cm_fax_no_comment,
  @p_cm_init_name, @p_cm_mcountry, @p_cm_mcountry_code, @p_cm_mobile_phone, @p_cm_mobile_phone_comment,
  @p_cm_mobile_phone1, @p_cm_mobile_phone1_comment, @p_cm_mpost_code, @p_cm_mstate, @p_cm_mstreet_name1,
  @p_cm_mstreet_name2, @p_cm_msuburb, @p_cm_name, @p_cm_office, @p_cm_payment_method, @p_cm_profile7,
  @p_cm_prv_phone, @p_cm_prv_phone_comment, @p_cm_rcountry, @p_cm_rcountry_code, @p_cm_refer_by,
  @p_cm_refer_type, @p_cm_remarks, @p_cm_retain_flag, @p_cm_rpost_code, @p_cm_rstate, @p_cm_rstreet_name1,
  @p_cm_rstreet_name2, @p_cm_rsuburb, @p_cm_salutatn, @p_cm_salutatn1, @p_cm_salutatn2, @p_cm_scale,
  @p_cm_scountry, @p_cm_scountry_code, @p_cm_sname, @p_cm_spost_code, @p_cm_sstate, @p_cm_sstreet_name1,
  @p_cm_sstreet_name2, @p_cm_ssuburb, @p_cm_statement, @p_cm_surname1, @p_cm_tax_country, @p_cm_tax_file_no,
  @p_cm_title1, @p_cm_type, @p_cm_verified_date, @p_cm_verified_user, @p_cm_website, @p_cm_website_comment,
  @p_cm_gst_exempt, @p_cm_rwt, @p_cm_bill_type, @p_cm_joint_list, @p_cm_client_manager, @p_cm_pref_sms,
  @p_cm_pref_doc, @p_cm_db_particulars, @p_cm_db_analysis, @p_cm_db_reference, @p_cm_global_intermediary_id_no,
  @p_cm_tax_country2, @p_cm_tax_file_no2, @p_cm_abn2, @p_cm_acn2
WHERE @p_action = 'Add';
-- A changed mailing or street address is kept in AddressChanges (usp_cm_cmna_GetAddressChanges).
INSERT INTO AddressChanges (cmna_client_no, cmna_date, cmna_user, cmna_mstreet_name1, cmna_mstreet_name2,
  cmna_msuburb, cmna_mstate, cmna_mpost_code, cmna_mcountry, cmna_rstreet_name1, cmna_rstreet_name2,
  cmna_rsuburb, cmna_rstate, cmna_rpost_code, cmna_rcountry)
SELECT cm_client_no, @now, @p_cm_act_user, cm_mstreet_name1, cm_mstreet_name2, cm_msuburb, cm_mstate,
  cm_mpost_code, cm_mcountry, cm_rstreet_name1, cm_rstreet_name2, cm_rsuburb, cm_rstate, cm_rpost_code,
  cm_rcountry
FROM Client WHERE @p_action = 'Update' AND cm_client_no = @p_cm_client_no
  AND (nullif(cm_mstreet_name1, ''), nullif(cm_mstreet_name2, ''), nullif(cm_msuburb, ''),
    nullif(cm_mstate, ''), nullif(cm_mpost_code, ''), nullif(cm_mcountry, ''), nullif(cm_rstreet_name1, ''),
    nullif(cm_rstreet_name2, ''), nullif(cm_rsuburb, ''), nullif(cm_rstate, ''), nullif(cm_rpost_code, ''),
    nullif(cm_rcountry, ''))
  IS NOT (nullif(@p_cm_mstreet_name1, ''), nullif(@p_cm_mstreet_name2, ''), nullif(@p_cm_msuburb, ''),
    nullif(@p_cm_mstate, ''), nullif(@p_cm_mpost_code, ''), nullif(@p_cm_mcountry, ''),
    nullif(@p_cm_rstreet_name1, ''), nullif(@p_cm_rstreet_name2, ''), nullif(@p_cm_rsuburb, ''),
    nullif(@p_cm_rstate, ''), nullif(@p_cm_rpost_code, ''), nullif(@p_cm_rcountry, ''));
UPDATE Client SET cm_act_date = @now, cm_act_user = @p_cm_act_user, cm_file_no = @p_cm_file_no,
  cm_abn = @p_cm_abn, cm_acn = @p_cm_acn, cm_address1 = @p_cm_address1, cm_alert_flag = @p_cm_alert_flag,
  cm_alias = @p_cm_alias, cm_allow_matters = @p_cm_allow_matters, cm_bus_phone = @p_cm_bus_phone,
  cm_bus_phone_comment = @p_cm_bus_phone_comment, cm_bypass_overdue = @p_cm_bypass_overdue, cm_ch_name1 =
  @p_cm_ch_name1, cm_commission_rate = @p_cm_commission_rate, cm_credit_limit = @p_cm_credit_limit,
  cm_credit_status = @p_cm_credit_status, cm_credit_terms = @p_cm_credit_terms, cm_customer_no =
  @p_cm_customer_no, cm_db_acct = @p_cm_db_acct, cm_db_bank = @p_cm_db_bank, cm_db_br = @p_cm_db_br, cm_db_name
  = @p_cm_db_name, cm_def_gl_acct = @p_cm_def_gl_acct, cm_dir_phone = @p_cm_dir_phone, cm_dir_phone_comment =
  @p_cm_dir_phone_comment, cm_dob1 = @p_cm_dob1, cm_dod1 = @p_cm_dod1, cm_dx_no = @p_cm_dx_no, cm_dx_town =
  @p_cm_dx_town, cm_email_address = @p_cm_email_address, cm_email_address_comment = @p_cm_email_address_comment,
  cm_email_address1 = @p_cm_email_address1, cm_email_address1_comment = @p_cm_email_address1_comment,
  cm_firm_classification = @p_cm_firm_classification, cm_ext_name = @p_cm_ext_name, cm_fax_no = @p_cm_fax_no,
  cm_fax_no_comment = @p_cm_fax_no_comment, cm_init_name = @p_cm_init_name, cm_mcountry = @p_cm_mcountry,
  cm_mcountry_code = @p_cm_mcountry_code, cm_mobile_phone = @p_cm_mobile_phone, cm_mobile_phone_comment =
  @p_cm_mobile_phone_comment, cm_mobile_phone1 = @p_cm_mobile_phone1, cm_mobile_phone1_comment =
  @p_cm_mobile_phone1_comment, cm_mpost_code = @p_cm_mpost_code, cm_mstate = @p_cm_mstate, cm_mstreet_name1 =
  @p_cm_mstreet_name1, cm_mstreet_name2 = @p_cm_mstreet_name2, cm_msuburb = @p_cm_msuburb, cm_name = @p_cm_name,
  cm_office = @p_cm_office, cm_payment_method = @p_cm_payment_method, cm_profile7 = @p_cm_profile7, cm_prv_phone
  = @p_cm_prv_phone, cm_prv_phone_comment = @p_cm_prv_phone_comment, cm_rcountry = @p_cm_rcountry,
  cm_rcountry_code = @p_cm_rcountry_code, cm_refer_by = @p_cm_refer_by, cm_refer_type = @p_cm_refer_type,
  cm_remarks = @p_cm_remarks, cm_retain_flag = @p_cm_retain_flag, cm_rpost_code = @p_cm_rpost_code, cm_rstate =
  @p_cm_rstate, cm_rstreet_name1 = @p_cm_rstreet_name1, cm_rstreet_name2 = @p_cm_rstreet_name2, cm_rsuburb =
  @p_cm_rsuburb, cm_salutatn = @p_cm_salutatn, cm_salutatn1 = @p_cm_salutatn1, cm_salutatn2 = @p_cm_salutatn2,
  cm_scale = @p_cm_scale, cm_scountry = @p_cm_scountry, cm_scountry_code = @p_cm_scountry_code, cm_sname =
  @p_cm_sname, cm_spost_code = @p_cm_spost_code, cm_sstate = @p_cm_sstate, cm_sstreet_name1 =
  @p_cm_sstreet_name1, cm_sstreet_name2 = @p_cm_sstreet_name2, cm_ssuburb = @p_cm_ssuburb, cm_statement =
  @p_cm_statement, cm_surname1 = @p_cm_surname1, cm_tax_country = @p_cm_tax_country, cm_tax_file_no =
  @p_cm_tax_file_no, cm_title1 = @p_cm_title1, cm_type = @p_cm_type, cm_verified_date = @p_cm_verified_date,
  cm_verified_user = @p_cm_verified_user, cm_website = @p_cm_website, cm_website_comment =
  @p_cm_website_comment, cm_gst_exempt = @p_cm_gst_exempt, cm_rwt = @p_cm_rwt, cm_bill_type = @p_cm_bill_type,
  cm_joint_list = @p_cm_joint_list, cm_client_manager = @p_cm_client_manager, cm_pref_sms = @p_cm_pref_sms,
  cm_pref_doc = @p_cm_pref_doc, cm_db_particulars = @p_cm_db_particulars, cm_db_analysis = @p_cm_db_analysis,
  cm_db_reference = @p_cm_db_reference, cm_global_intermediary_id_no = @p_cm_global_intermediary_id_no,
  cm_tax_country2 = @p_cm_tax_country2, cm_tax_file_no2 = @p_cm_tax_file_no2, cm_abn2 = @p_cm_abn2, cm_acn2 =
  @p_cm_acn2
WHERE @p_action = 'Update' AND cm_client_no = @p_cm_client_no;
