-- SQL Server stand-in: the database's tables in SQLite's dialect, named as the typed DataSets and the
-- code's SQL name them. Column types are written as SQL Server names them; the stand-in sends each column
-- as that type (see ../README.md). Run at every start: IF NOT EXISTS keeps the data already in the file.

-- System parameters: one row per (Par_Type, Par_Code). Type 'TO' rows give SqlManager its per-procedure
-- command timeouts (Par_Acct1 = text to find in the command, Par_Num2 = seconds).
CREATE TABLE IF NOT EXISTS Parameters (
  Par_ID integer PRIMARY KEY AUTOINCREMENT,
  Par_Type varchar NOT NULL,
  Par_Code varchar NOT NULL,
  Par_Descript varchar,
  Par_Acct1 varchar,
  Par_Num1 decimal,
  Par_Num2 int,
  Par_Num3 decimal,
  Par_Date datetime,
  Par_Flag varchar,
  Par_parent varchar,
  par_details_1 varchar,
  par_details_2 varchar,
  par_details_3 varchar,
  par_details_4 varchar,
  par_details7 varchar,
  par_visible varchar,
  par_tree_parent varchar,
  par_act_date datetime,
  par_act_usr varchar,
  UNIQUE (Par_Type, Par_Code)
);

-- Resources (staff and users), as ResourcesDataSet.Resources names them; re_2fa_secret holds the encrypted
-- two-factor secret (TwoFactorManager); re_p_method 1 marks an old-style password hash (LoginHelper converts
-- it at the next login); re_login_attempt(_time) count failed logins (FailedLoginsTracker); the login
-- reports an expired password once re_password_expiry has passed.
CREATE TABLE IF NOT EXISTS Resources (
  re_id integer PRIMARY KEY AUTOINCREMENT,
  re_res_no varchar NOT NULL UNIQUE,
  re_descript varchar,
  re_sdescript varchar,
  re_type varchar,
  re_office varchar,
  re_email_address varchar,
  re_password varchar,
  re_p_method int,
  re_password_expiry datetime,
  re_login_attempt int,
  re_login_attempt_time datetime,
  re_system_access varchar,
  re_search_logins varchar DEFAULT '',
  re_2fa_secret varchar DEFAULT '',
  re_act_date datetime,
  re_act_usr varchar,
  re_act_rate decimal(15,2),
  re_bc int,
  re_chg_rate decimal(15,2),
  re_client_no varchar,
  re_date_pwc datetime,
  re_date_terminated datetime,
  re_eff_date datetime,
  re_ext_no varchar,
  re_fte decimal,
  re_limit int,
  re_limit_po int,
  re_location varchar,
  re_mob_phone varchar,
  re_old_act_rate decimal(15,2),
  re_old_chg_rate decimal(15,2),
  re_old_office varchar,
  re_old_type varchar,
  re_outlooktasks_override varchar,
  re_phone_no varchar,
  re_position varchar,
  re_ppl varchar,
  re_remarks varchar,
  re_scan_op_no int,
  re_sync_emails varchar,
  re_outlook_sync_date datetime, -- when the user's Outlook mail was last kept in step with the folios (FoliosManager.UpdateOutlookSyncTime)
  re_members_key varchar -- the user's authorisation key, which a members-site login hands on and with which it signs in to the request workbench (srvsys_login_members_site)
);

-- Banks: number, title, type (0 general, 1 trust, as BankBalanceDetails.Types) and the balances on the cash
-- and accrual basis (AccountingManager.GetBankDetails).
CREATE TABLE IF NOT EXISTS Bank (
  bk_bank varchar PRIMARY KEY,
  bk_name varchar,
  bk_type int NOT NULL DEFAULT 0,
  bk_cash_balance decimal(15,2) NOT NULL DEFAULT 0,
  bk_accrual_balance decimal(15,2) NOT NULL DEFAULT 0
);

-- Core tables that many managers share (entities, matters, folios with their stored files, bring-ups, diary,
-- costs): each holds the columns of the typed DataSet table that mirrors it. A procedure that needs another
-- column of one of them adds it here, in its table.

-- Entities (clients and parties), EntityDetailsDataSet.Entity; cm_ID and cm_file_no are numbers, cm_client_no the key.
CREATE TABLE IF NOT EXISTS Client (
  cm_client_no varchar PRIMARY KEY,
  cm_abn varchar,
  cm_abn2 varchar,
  cm_acn varchar,
  cm_acn2 varchar,
  cm_act_date datetime,
  cm_act_user varchar,
  cm_address1 varchar,
  cm_alert_flag varchar,
  cm_alias varchar,
  cm_allow_matters varchar,
  cm_bill_type varchar,
  cm_bus_phone varchar,
  cm_bus_phone_comment varchar,
  cm_bypass_overdue varchar,
  cm_ch_name1 varchar,
  cm_client_manager varchar,
  cm_commission_rate varchar,
  cm_credit_limit varchar,
  cm_credit_status varchar,
  cm_credit_terms varchar,
  cm_customer_no varchar,
  cm_db_acct varchar,
  cm_db_analysis varchar,
  cm_db_bank varchar,
  cm_db_br varchar,
  cm_db_name varchar,
  cm_db_particulars varchar,
  cm_db_reference varchar,
  cm_def_gl_acct varchar,
  cm_dir_phone varchar,
  cm_dir_phone_comment varchar,
  cm_dob1 datetime,
  cm_dod1 datetime,
  cm_dx_no varchar,
  cm_dx_town varchar,
  cm_email_address varchar,
  cm_email_address1 varchar,
  cm_email_address1_comment varchar,
  cm_email_address_comment varchar,
  cm_ext_name varchar,
  cm_fax_no varchar,
  cm_fax_no_comment varchar,
  cm_file_no int,
  cm_firm_classification varchar,
  cm_global_intermediary_id_no varchar,
  cm_gst_exempt varchar,
  cm_ID int,
  cm_init_name varchar,
  cm_ins_date datetime,
  cm_ins_user varchar,
  cm_joint_list varchar,
  cm_mcountry varchar,
  cm_mcountry_code varchar,
  cm_mobile_phone varchar,
  cm_mobile_phone1 varchar,
  cm_mobile_phone1_comment varchar,
  cm_mobile_phone_comment varchar,
  cm_mpost_code varchar,
  cm_mstate varchar,
  cm_mstreet_name1 varchar,
  cm_mstreet_name2 varchar,
  cm_msuburb varchar,
  cm_name varchar,
  cm_office varchar,
  cm_payment_method varchar,
  cm_pref_doc varchar,
  cm_pref_sms varchar,
  cm_profile7 varchar,
  cm_prv_phone varchar,
  cm_prv_phone_comment varchar,
  cm_rcountry varchar,
  cm_rcountry_code varchar,
  cm_refer_by varchar,
  cm_refer_type varchar,
  cm_remarks varchar,
  cm_retain_flag varchar,
  cm_rpost_code varchar,
  cm_rstate varchar,
  cm_rstreet_name1 varchar,
  cm_rstreet_name2 varchar,
  cm_rsuburb varchar,
  cm_rwt varchar,
  cm_salutatn varchar,
  cm_salutatn1 varchar,
  cm_salutatn2 varchar,
  cm_scale varchar,
  cm_scountry varchar,
  cm_scountry_code varchar,
  cm_sname varchar,
  cm_spost_code varchar,
  cm_sstate varchar,
  cm_sstreet_name1 varchar,
  cm_sstreet_name2 varchar,
  cm_ssuburb varchar,
  cm_statement varchar,
  cm_surname1 varchar,
  cm_tax_country varchar,
  cm_tax_country2 varchar,
  cm_tax_file_no varchar,
  cm_tax_file_no2 varchar,
  cm_title1 varchar,
  cm_type varchar,
  cm_verified_date datetime,
  cm_verified_user varchar,
  cm_website varchar,
  cm_website_comment varchar
);

-- Matters, MatterDataSet.Matters; cma_client is the Client (cm_client_no).
CREATE TABLE IF NOT EXISTS Matter (
  cma_matter int PRIMARY KEY,
  cma_account_to varchar,
  cma_act_date datetime,
  cma_act_user varchar,
  cma_alert_flag varchar,
  cma_arch_no varchar,
  cma_bc_no varchar,
  cma_bill_entity varchar,
  cma_bill_freq varchar,
  cma_bill_key varchar,
  cma_bill_type varchar,
  cma_calc_fid varchar,
  cma_chg_type varchar,
  cma_client varchar,
  cma_client_ref varchar,
  cma_client_web_access varchar,
  cma_collection varchar,
  cma_commission varchar,
  cma_contact_id varchar,
  cma_contact_no varchar,
  cma_date_cl datetime,
  cma_date_op datetime,
  cma_dd_date datetime,
  cma_dd_freq varchar,
  cma_dd_int_type varchar,
  cma_dd_last_pay_date varchar,
  cma_dd_mop varchar,
  cma_dd_notice_date varchar,
  cma_dd_payment_remarks varchar,
  cma_dd_repayments varchar,
  cma_deb_flag varchar,
  cma_desc varchar,
  cma_destroy_date datetime,
  cma_destroy_date_actual datetime,
  cma_details7 varchar,
  cma_disb_lim decimal(15,2),
  cma_est_bill_date datetime,
  cma_est_fee decimal(15,2),
  cma_ext_desc varchar,
  cma_fee_basis varchar,
  cma_gst_exempt varchar,
  cma_install_amt varchar,
  cma_int_date varchar,
  cma_limit_date datetime,
  cma_location varchar,
  cma_master int,
  cma_missing varchar,
  cma_mop varchar,
  cma_office varchar,
  cma_op_ref varchar,
  cma_orig_deb varchar,
  cma_paralegal varchar,
  cma_partner varchar,
  cma_payment_remarks varchar,
  cma_plan_date varchar,
  cma_ppl varchar,
  cma_quantum decimal(15,2),
  cma_refer_by varchar,
  cma_refer_type varchar,
  cma_retain varchar,
  cma_review_date varchar,
  cma_scale varchar,
  cma_sec_level varchar,
  cma_security varchar,
  cma_security_details varchar,
  cma_security_type varchar,
  cma_size varchar,
  cma_status varchar,
  cma_trf_matter varchar,
  cma_trt_bank varchar,
  cma_upfront_payment varchar,
  cma_wip_limit decimal(15,2),
  cma_work_typ varchar,
  cma_trust_stmt_date datetime -- the date of the last trust statement (MatterManager.SetTrustStatementLastDate)
);

-- The folio register, FoliosDataSet.Folios (Folio_No from sequence FO); its file lies in Folios_Storage.
CREATE TABLE IF NOT EXISTS Matter_Folios (
  Folio_No int PRIMARY KEY,
  mfo_act_date datetime,
  mfo_act_user varchar,
  mfo_archive_directory varchar,
  mfo_author varchar,
  mfo_based_on_fol_no int,
  mfo_client_web_access varchar,
  mfo_date_crt datetime,
  mfo_date_destroyed datetime,
  mfo_date_disclosed datetime,
  mfo_date_sr datetime,
  mfo_date_trf datetime,
  mfo_destroyed varchar,
  mfo_destroyed_user varchar,
  mfo_disclosed varchar,
  mfo_discoverable varchar,
  mfo_event varchar,
  mfo_event_task varchar,
  mfo_event_type varchar,
  mfo_file_ind varchar,
  mfo_importance varchar,
  mfo_info_type varchar,
  mfo_location varchar,
  mfo_matter int,
  mfo_memo_amount decimal(15,2),
  mfo_milestone_flag varchar,
  mfo_orig_fol varchar,
  mfo_orig_fol_no int,
  mfo_part_no int,
  mfo_print varchar,
  mfo_privileged varchar,
  mfo_ref_no varchar,
  mfo_reg_type varchar,
  mfo_ret_date datetime,
  mfo_retention_type varchar,
  mfo_sec_level varchar,
  mfo_signature_status varchar,
  mfo_status varchar,
  mfo_time int,
  mfo_to_from varchar,
  mfo_type varchar,
  mfo_ver_no int,
  mfo_text_word7 varchar
);

-- Stored files and versions of folios, FoliosStorageDataSet.Folios_Storage.
CREATE TABLE IF NOT EXISTS Folios_Storage (
  fs_id integer PRIMARY KEY AUTOINCREMENT,
  fs_act_date datetime,
  fs_checksum varchar,
  fs_client_web_access varchar,
  fs_file_name varchar,
  fs_file_size bigint,
  fs_folio_no int,
  fs_locator varchar,
  fs_mail_attachment_count int,
  fs_mail_sent_on datetime,
  fs_server varchar,
  fs_status varchar,
  fs_storage varchar,
  fs_act_user varchar,
  fes_holder varchar,
  fes_location varchar,
  fes_date datetime,
  fes_type varchar
);

-- Bring-ups, BringUpsDataSet.To_Do_List.
CREATE TABLE IF NOT EXISTS To_Do_List (
  tdl_item_no integer PRIMARY KEY AUTOINCREMENT,
  tdl_act_date datetime,
  tdl_act_user varchar,
  tdl_client_web_access varchar,
  tdl_details varchar,
  tdl_est_time decimal(15,2),
  tdl_limit_date datetime,
  tdl_nxt_act varchar,
  tdl_nxt_task varchar,
  tdl_officer varchar,
  tdl_ol_ref varchar,
  tdl_orig_limit_date datetime,
  tdl_orig_officer varchar,
  tdl_override_template varchar,
  tdl_owner varchar,
  tdl_priority int,
  tdl_ref_ind varchar,
  tdl_ref_no varchar,
  tdl_reminder_datetime datetime,
  tdl_reminder_flag varchar
);

-- Diary appointments, DiaryDataSet.Diary.
CREATE TABLE IF NOT EXISTS Diary (
  di_ID integer PRIMARY KEY AUTOINCREMENT,
  di_act_date datetime,
  di_act_user varchar,
  di_barrister varchar,
  di_date datetime,
  di_date_to datetime,
  di_details7 varchar,
  di_ins_date datetime,
  di_ins_usr varchar,
  di_judge varchar,
  di_location varchar,
  di_matter int,
  di_officer varchar,
  di_parties varchar,
  di_personal varchar,
  di_set_alarm int,
  di_type varchar
);

-- Matter costs (time and disbursements), CostHistoryDataSet.Cost_History.
CREATE TABLE IF NOT EXISTS Cost_History (
  mc_ID integer PRIMARY KEY AUTOINCREMENT,
  mc_act_cost decimal(15,2),
  mc_act_date datetime,
  mc_act_user varchar,
  mc_amount decimal(15,2),
  mc_audit_no int,
  mc_bank_no varchar,
  mc_bill_flag varchar,
  mc_bill_seq int,
  mc_binv varchar,
  mc_calc_wip varchar,
  mc_date datetime,
  mc_exp_type varchar,
  mc_flag varchar,
  mc_gst_billed decimal(15,2),
  mc_gst_flag varchar,
  mc_gst_paid decimal(15,2),
  mc_jrnl_no varchar,
  mc_matter int,
  mc_nar varchar,
  mc_person_no varchar,
  mc_pno int,
  mc_ppl varchar,
  mc_reduce_amt decimal(15,2),
  mc_reduce_mc_id int,
  mc_ref_no varchar,
  mc_remarks varchar,
  mc_scale_amount decimal(15,2),
  mc_scale_units decimal(15,2),
  mc_service_no int,
  mc_source_no int,
  mc_sys varchar,
  mc_time_from int,
  mc_time_to int,
  mc_tr_type varchar,
  mc_trf_matter int,
  mc_units decimal(15,2),
  mc_voucher int,
  mc_work_unit varchar,
  mc_work_value decimal(15,2),
  mc_ybd datetime
);

-- Litigation (part 009): one table per typed DataSet table that its gsp_ls_* procedures save; x_act_date is
-- the action date a save compares (optimistic concurrency) and renews.
CREATE TABLE IF NOT EXISTS ls_Parties (
  pa_id integer PRIMARY KEY AUTOINCREMENT,
  pa_matter_no int,
  pa_party_name varchar(60),
  pa_party_type varchar(30),
  pa_act_date datetime,
  pa_act_user varchar(8)
);
CREATE TABLE IF NOT EXISTS ls_Boxes (
  bx_id integer PRIMARY KEY AUTOINCREMENT,
  bx_box_no varchar(20),
  bx_location varchar(30),
  bx_matter_no int,
  bx_recd_date datetime,
  bx_recd_from varchar(50),
  bx_remarks varchar(50),
  bx_ret_date datetime,
  bx_act_date datetime,
  bx_act_user varchar(8),
  UNIQUE (bx_matter_no, bx_box_no)
);
CREATE TABLE IF NOT EXISTS ls_MatterCases (
  lcma_matter int PRIMARY KEY,
  lcma_desc varchar(50),
  lcma_doc_directory varchar(128),
  lcma_last_updated datetime,
  lcma_sec_level varchar(2),
  lcma_act_date datetime,
  lcma_act_user varchar(8)
);
CREATE TABLE IF NOT EXISTS ls_CaseAttributes (
  lcaf_id integer PRIMARY KEY AUTOINCREMENT,
  lcaf_data_type varchar(2),
  lcaf_desc varchar(30),
  lcaf_disp_seq int,
  lcaf_field_id varchar(2),
  lcaf_help_text varchar(50),
  lcaf_mandatory varchar(1),
  lcaf_matter int,
  lcaf_remarks7 varchar(1024),
  lcaf_act_date datetime,
  lcaf_act_user varchar(8)
);
CREATE TABLE IF NOT EXISTS ls_DataTypes (
  dt_id integer PRIMARY KEY AUTOINCREMENT,
  dt_data_type varchar(2),
  dt_desc varchar(30),
  dt_matter int,
  dt_no_values varchar(1),
  dt_remark varchar(40),
  dt_act_date datetime,
  dt_act_user varchar(8)
);
CREATE TABLE IF NOT EXISTS ls_DataValues (
  dtv_id integer PRIMARY KEY AUTOINCREMENT,
  dtv_data_type varchar(2),
  dtv_matter int,
  dtv_value varchar(128),
  dtv_name varchar(40),
  dtv_organisation varchar(40),
  dtv_position varchar(40),
  dtv_act_date datetime,
  dtv_act_user varchar(8)
);
CREATE TABLE IF NOT EXISTS ls_Notations (
  no_id integer PRIMARY KEY AUTOINCREMENT,
  folio_no int,
  no_date datetime,
  no_info7 varchar(4096),
  no_matter int,
  no_page_no int,
  officer_id varchar(8),
  no_act_date datetime,
  no_act_usr varchar(8)
);
CREATE TABLE IF NOT EXISTS ls_RelatedData (
  rdv_id integer PRIMARY KEY AUTOINCREMENT,
  rdv_child int,
  rdv_data_type varchar(2),
  rdv_matter int,
  rdv_parent int,
  rdv_reason varchar(40),
  rdv_reason_oth varchar(40),
  rdv_act_date datetime,
  rdv_act_user varchar(8)
);
CREATE TABLE IF NOT EXISTS ls_RelatedFolios (
  for_id integer PRIMARY KEY AUTOINCREMENT,
  for_comments varchar(256),
  for_folio_no int,
  for_matter_no int,
  for_reason varchar(1),
  for_rel_fno int,
  for_act_date datetime,
  for_act_user varchar(8)
);
CREATE TABLE IF NOT EXISTS ls_TheirDiscovery (
  td_id integer PRIMARY KEY AUTOINCREMENT,
  td_discovery_no varchar(14),
  td_folio_no int,
  td_matter_no int,
  td_party_id int,
  td_act_date datetime,
  td_act_user varchar(8)
);
CREATE TABLE IF NOT EXISTS ls_Folios (
  folio_no int PRIMARY KEY,
  lfo_date_crt datetime,
  lfo_date_end datetime,
  lfo_date_flag varchar(3),
  lfo_date_recd datetime,
  lfo_description varchar(50),
  lfo_discoverable varchar(1),
  lfo_document_no varchar(16),
  lfo_exhibit_comments varchar(256),
  lfo_exhibit_no varchar(20),
  lfo_host_document_no varchar(16),
  lfo_ins_user varchar(8),
  lfo_location varchar(30),
  lfo_matter int,
  lfo_no_pages int,
  lfo_non_paper varchar(1),
  lfo_orig_fol varchar(1),
  lfo_our_disc varchar(14),
  lfo_page int,
  lfo_priv_basis varchar(50),
  lfo_privileged varchar(1),
  lfo_register char(1),
  lfo_in_discovery_list varchar(50),
  lfo_review_date datetime,
  lfo_reviewed_by varchar(8),
  lfo_sec_level varchar(2),
  lfo_source int,
  lfo_text_word7 varchar(2048),
  lfo_transcript varchar(256),
  lfo_volume varchar(10),
  lfo_act_date datetime,
  lfo_act_user varchar(8)
);
CREATE TABLE IF NOT EXISTS ls_AttributeIndexes (
  dai_id integer PRIMARY KEY AUTOINCREMENT,
  dai_matter int,
  dai_folio_no int,
  dai_field_id varchar(2),
  dai_data_type varchar(2),
  dai_dv_id int,
  dai_act_date datetime,
  dai_act_user varchar(8)
);
CREATE TABLE IF NOT EXISTS ls_DocumentNumbers (
  vd_id integer PRIMARY KEY AUTOINCREMENT,
  vd_matter int NOT NULL,
  vd_no varchar(16) NOT NULL,
  UNIQUE (vd_matter, vd_no)
);

-- Numbering sequences of srvsys_nextnoc: the last number given per application code ('FO' folios, ...).
CREATE TABLE IF NOT EXISTS sys_NextNumbers (
  nn_application varchar PRIMARY KEY,
  nn_last int NOT NULL
);

-- Successful logins: who, from which computer, user and domain, with which version and login system, when
-- (SecurityManager.UpdateLoginHistory).
CREATE TABLE IF NOT EXISTS LoginHistory (
  lh_id integer PRIMARY KEY AUTOINCREMENT,
  lh_userid varchar NOT NULL,
  lh_computer_name varchar,
  lh_win_user_name varchar,
  lh_domain varchar,
  lh_version varchar,
  lh_login_system varchar,
  lh_date datetime,
  lh_logout_date datetime
);

-- The versions that the database requires of the application service and the clients, and its own schema
-- version (SystemManager.CheckVersions).
CREATE TABLE IF NOT EXISTS ZVersion (
  ver_id integer PRIMARY KEY AUTOINCREMENT,
  ver_bus_layer varchar,
  ver_client varchar,
  ver_database varchar
);

-- Field properties (labels, help texts, Y/N settings), as ZlmPropertiesDataSet.ZLM_Properties names them.
-- No DataSet names the last three: the table a field belongs to (usp_lm_SearchByFields' p_table) and, for
-- the web service's data access (027 ZlmPropertiesMapper), the name it shows the column under and whether
-- the column holds a Y/N flag.
CREATE TABLE IF NOT EXISTS ZLM_Properties (
  lm_id integer PRIMARY KEY AUTOINCREMENT,
  lm_type int,
  lm_name varchar NOT NULL,
  lm_description varchar,
  lm_label varchar,
  lm_generate varchar,
  lm_audit varchar,
  lm_func_group varchar,
  lm_allow_delete varchar,
  lm_date_only varchar,
  lm_merge varchar,
  lm_par_type varchar,
  lm_table varchar,
  lm_service_field_name varchar,
  lm_flag_field varchar
);

-- The web service's generic data access (026 LMServiceConfig): one row per service path, with the procedures
-- that get, get by id, add, update and delete its records. The table's name is not in the code.
CREATE TABLE IF NOT EXISTS Service_Config (
  service_path varchar NOT NULL PRIMARY KEY,
  table_for_meta varchar NOT NULL,
  get_proc varchar NOT NULL,
  get_by_id_proc varchar NOT NULL,
  update_proc varchar NOT NULL,
  add_proc varchar NOT NULL,
  delete_proc varchar NOT NULL
);

-- Single touch payroll reports (PayrollManager): one row per pay event report, moving through the
-- StpReportStatus names in stp_status; stp_status_date is when the status was set.
CREATE TABLE IF NOT EXISTS pp_stp_reports (
  stp_id integer PRIMARY KEY AUTOINCREMENT,
  stp_status varchar NOT NULL,
  stp_status_date datetime,
  stp_conversation_id varchar,
  stp_response text
);

-- The pay event data of an STP report (srvpp_get_stp_payevent_data, 2018 layout): one table per result set, as
-- PayrollDataSet names the columns, each row keyed by the report's stp_id.
CREATE TABLE IF NOT EXISTS pp_stp_payevent (
  stp_id int NOT NULL,
  AmendmentI varchar,
  AustralianBusinessNumberId varchar,
  CountryC varchar,
  DetailsOrganisationalNameT varchar,
  ElectronicMailAddressT varchar,
  IntSignatureD datetime,
  IntStatementAcceptedI varchar,
  InteractionTransactionId varchar,
  Line1T varchar,
  Line2T varchar,
  LocalityNameT varchar,
  MessageTimestampGenerationDt varchar,
  OrganisationDetailsOrganisationBranchC varchar,
  PayAsYouGoWithholdingTaxWithheldA decimal(18,2),
  PaymentRecordTransactionD varchar,
  PersonUnstructuredNameFullNameT varchar,
  PostcodeT varchar,
  SoftwareInformationBusinessManagementSystemId varchar,
  StateOrTerritoryC varchar,
  TelephoneMinimalN varchar,
  TotalGrossPaymentsWithholdingA decimal(18,2),
  TotalChildSupportGarnisheeA decimal(18,2),
  TotalChildSupportWithholdingA decimal(18,2)
);
CREATE TABLE IF NOT EXISTS pp_stp_payevent_emp (
  stp_id int NOT NULL,
  BirthDm varchar,
  BirthM varchar,
  BirthY varchar,
  CountryC varchar,
  ElectronicMailAddressT varchar,
  EmployerContributionsSuperannuationGuaranteeA decimal(18,2),
  EmployerReportableA decimal(18,2),
  EmploymentEndD datetime,
  EmploymentPayrollNumberId varchar,
  EmploymentStartD datetime,
  EndD datetime,
  FBTExemptA decimal(18,2),
  FBTTaxableA decimal(18,2),
  FamilyNameT varchar,
  GivenNameT varchar,
  GrossA decimal(18,2),
  Line1T varchar,
  Line2T varchar,
  LocalityNameT varchar,
  OrdinaryTimeEarningsA decimal(18,2),
  PayrollEventFinalI varchar,
  PostcodeT varchar,
  StartD datetime,
  StateOrTerritoryC varchar,
  TaxFileNumberId varchar,
  TaxWithheldA decimal(18,2),
  TelephoneMinimalN varchar,
  UnusedAnnualOrLongServiceLeavePaymentLumpSumAA decimal(18,2),
  UnusedAnnualOrLongServiceLeavePaymentLumpSumAT varchar,
  UnusedAnnualOrLongServiceLeavePaymentLumpSumBA decimal(18,2),
  UnusedAnnualOrLongServiceLeavePaymentLumpSumDA decimal(18,2),
  UnusedAnnualOrLongServiceLeavePaymentLumpSumEA decimal(18,2),
  WorkplaceFeesA decimal(18,2),
  WorkplaceGivingA decimal(18,2),
  AustralianBusinessNumberId varchar,
  CessationTypeC varchar,
  ChildSupportGarnisheeA decimal(18,2),
  ChildSupportWithholdingA decimal(18,2),
  EmploymentBasisCode varchar,
  GrossBonusesAndCommissionsA decimal(18,2),
  OvertimePaymentA decimal(18,2),
  TaxOffsetClaimTotalA decimal(18,2),
  TaxTreatmentC varchar
);
CREATE TABLE IF NOT EXISTS pp_stp_auditno (
  stp_id int NOT NULL,
  SignatoryId varchar,
  UpdateEventIndicator int
);
CREATE TABLE IF NOT EXISTS pp_stp_allowances (
  stp_id int NOT NULL,
  EmpNo varchar,
  IndividualNonBusinessEmploymentAllowancesA decimal(18,2),
  OtherAllowanceTypeDe varchar,
  TypeC varchar
);
CREATE TABLE IF NOT EXISTS pp_stp_etp (
  stp_id int NOT NULL,
  EmpNo varchar,
  PaymentRecordPaymentEffectiveD datetime,
  SuperannuationEmploymentTerminationTaxableComponentTotalA decimal(18,2),
  SuperannuationTaxFreeComponentA decimal(18,2),
  TaxWithheldA decimal(18,2),
  TypeC varchar
);

-- Entities and records: entity attributes, relationships and photos (deeds are in the table Deeds, their
-- parties the VMatterParty1 rows with cmp_party_ind D, cmp_matter the dr_RSN), subject files and their parts, the tech
-- library, file requests, missing files, file referrals and file movements, each with every column of its typed
-- DataSet table. An item of records management is named by a file indicator and number: C entity (cm_file_no), D
-- deed (dr_RSN), S subject file (f_File_No), T tech library item (Item_No), M matter, F folio.
CREATE TABLE IF NOT EXISTS EntityAttributes (
  cl_id integer PRIMARY KEY AUTOINCREMENT,
  cl_act_date datetime,
  cl_act_usr varchar,
  cl_attr varchar,
  cl_client_no varchar,
  cl_date varchar,
  cl_remarks varchar,
  cl_type varchar
);
CREATE TABLE IF NOT EXISTS RelatedEntities (
  cmre_id integer PRIMARY KEY AUTOINCREMENT,
  cmre_act_date datetime,
  cmre_act_user varchar,
  cmre_child varchar,
  cmre_parent varchar,
  cmre_reason varchar,
  cmre_remarks varchar
);
-- Relationships that were deleted (gsp_en_cmre_Delete keeps each one here with its end date).
CREATE TABLE IF NOT EXISTS RelatedEntitiesHistory (
  cmrh_id integer PRIMARY KEY AUTOINCREMENT,
  cmrh_cmre_id int,
  cmrh_parent varchar,
  cmrh_child varchar,
  cmrh_reason varchar,
  cmrh_remarks varchar,
  cmrh_date_from datetime,
  cmrh_date_to datetime,
  cmrh_act_user varchar
);
CREATE TABLE IF NOT EXISTS client_image (
  ci_id integer PRIMARY KEY AUTOINCREMENT,
  ci_client_no varchar NOT NULL UNIQUE,
  ci_image varbinary,
  ci_act_date datetime,
  ci_act_user varchar
);
CREATE TABLE IF NOT EXISTS Files (
  f_File_No int PRIMARY KEY,
  f_act_date datetime,
  f_act_user varchar,
  f_date_cl varchar,
  f_date_op datetime,
  f_desc7 varchar,
  f_ext_ref varchar,
  f_part_ref int,
  f_ret_code varchar,
  f_sec_level varchar,
  f_store_ind varchar,
  f_type varchar
);
CREATE TABLE IF NOT EXISTS File_Parts (
  fip_ID integer PRIMARY KEY AUTOINCREMENT,
  fip_act_date datetime,
  fip_act_user varchar,
  fip_bc bigint,
  fip_date_op datetime,
  fip_File_Ind varchar,
  fip_File_No int,
  fip_part_No int,
  fip_remarks varchar,
  fip_store_add varchar,
  fip_store_ind varchar
);
-- The current location status of a file part (usp_rm_fip_UpdateStatus).
CREATE TABLE IF NOT EXISTS File_Parts_Current (
  fipc_file_ind varchar NOT NULL,
  fipc_file_no int NOT NULL,
  fipc_part_no int NOT NULL,
  fipc_on_loc varchar,
  fipc_date_loc datetime,
  fipc_act_user varchar,
  PRIMARY KEY (fipc_file_ind, fipc_file_no, fipc_part_no)
);
CREATE TABLE IF NOT EXISTS Tech_Library (
  Item_No int PRIMARY KEY,
  tl_act_date datetime,
  tl_act_user varchar,
  tl_author7 varchar,
  tl_contents varchar,
  tl_date_op datetime,
  tl_desc7 varchar,
  tl_edition varchar,
  tl_ext_ref varchar,
  tl_mat_type varchar,
  tl_pub_place varchar,
  tl_publisher varchar,
  tl_remarks7 varchar,
  tl_review_date datetime,
  tl_status varchar,
  tl_status_date datetime,
  tl_store_ind varchar,
  tl_subject7 varchar
);
CREATE TABLE IF NOT EXISTS File_Requests (
  fr_id integer PRIMARY KEY AUTOINCREMENT,
  fr_act_date datetime,
  fr_act_user varchar,
  fr_delivery_loc varchar,
  fr_exp_return_date datetime,
  fr_file_ind varchar,
  fr_file_no int,
  fr_file_part int,
  fr_issue_by varchar,
  fr_issue_date varchar,
  fr_reason varchar,
  fr_request_by varchar,
  fr_request_date datetime,
  fr_request_type varchar,
  fr_required_by_entity_id varchar,
  fr_required_by_resource_id varchar,
  fr_required_date datetime,
  fr_status varchar,
  fr_status_date datetime
);
CREATE TABLE IF NOT EXISTS Missing_Files (
  mf_id integer PRIMARY KEY AUTOINCREMENT,
  mf_act_date datetime,
  mf_act_user varchar,
  mf_file_ind varchar,
  mf_file_no int,
  mf_file_part int,
  mf_ins_date datetime,
  mf_ins_user varchar,
  mf_remarks varchar,
  mf_status varchar
);
-- wt_referred_to: the resources the item is referred to, comma-separated.
CREATE TABLE IF NOT EXISTS File_Referrals (
  ref_id integer PRIMARY KEY AUTOINCREMENT,
  ref_act_date datetime,
  ref_act_user varchar,
  ref_file_ind varchar,
  ref_file_no varchar,
  ref_ins_date datetime,
  ref_ins_user varchar,
  ref_issue_type varchar,
  ref_last_referred_by varchar,
  ref_last_referred_date datetime,
  ref_letter_of_instruction varchar,
  ref_priority int,
  ref_reason varchar,
  ref_remarks varchar,
  wt_ref_reason_desc varchar,
  wt_referred_to varchar
);
-- The resources for whom a referral is unread (usp_rm_ref_SetUnread).
CREATE TABLE IF NOT EXISTS File_Referrals_Unread (
  refu_ref_id int NOT NULL,
  refu_res_no varchar NOT NULL,
  PRIMARY KEY (refu_ref_id, refu_res_no)
);
-- Movements of files and their parts (mv_item_type a file indicator, mv_type I issue, R return, P permanent).
CREATE TABLE IF NOT EXISTS Movements (
  mv_ID integer PRIMARY KEY AUTOINCREMENT,
  mv_Officer_Id varchar,
  mv_act_date varchar,
  mv_date_moved varchar,
  mv_delivery_loc varchar,
  mv_item_no varchar,
  mv_item_type varchar,
  mv_part_no varchar,
  mv_remarks varchar,
  mv_to varchar,
  mv_to_entity_id varchar,
  mv_to_resource_id varchar,
  mv_type varchar
);

-- Folios, bring-ups, diary, scanned documents and cabinets. Matter_Folios.mfo_text_word7 holds a
-- folio's text (FoliosDataSet wt_text); Folios_Storage.fs_act_user is who last changed a stored file, and
-- fes_holder, fes_location ('[MACHINE]path'), fes_date and fes_type say who has it checked out, where and since
-- when (DmsDataSet.FolioDocument). To_Do_List_Audit keeps each deleted bring-up with why it went
-- (tdl_audit_action 'A' actioned, 'D' deleted), when and by whom; actioned ones show in the searches.
CREATE TABLE IF NOT EXISTS To_Do_List_Audit (
  tdl_item_no int,
  tdl_act_date datetime,
  tdl_act_user varchar,
  tdl_client_web_access varchar,
  tdl_details varchar,
  tdl_est_time decimal(15,2),
  tdl_limit_date datetime,
  tdl_nxt_act varchar,
  tdl_nxt_task varchar,
  tdl_officer varchar,
  tdl_ol_ref varchar,
  tdl_orig_limit_date datetime,
  tdl_orig_officer varchar,
  tdl_override_template varchar,
  tdl_owner varchar,
  tdl_priority int,
  tdl_ref_ind varchar,
  tdl_ref_no varchar,
  tdl_reminder_datetime datetime,
  tdl_reminder_flag varchar,
  tdl_audit_action varchar,
  tdl_audit_date datetime,
  tdl_audit_user varchar
);

-- Recurring bring-ups, RecurringBringupDataSet.Recurring_Bringup: every rbu_freq days (rbu_freq_ind 'D'), weeks
-- ('W'), months ('M') or years ('Y') from rbu_start_da until rbu_end_da; rbu_last_act is the last one raised.
CREATE TABLE IF NOT EXISTS Recurring_Bringup (
  rbu_ID integer PRIMARY KEY AUTOINCREMENT,
  rbu_act_date datetime,
  rbu_act_user varchar,
  rbu_details varchar,
  rbu_end_da datetime,
  rbu_est_time decimal(15,2),
  rbu_file_ind varchar,
  rbu_file_ref varchar,
  rbu_freq int,
  rbu_freq_ind varchar,
  rbu_last_act datetime,
  rbu_nxt_act varchar,
  rbu_nxt_task varchar,
  rbu_officer varchar,
  rbu_priority int,
  rbu_review_da datetime,
  rbu_start_da datetime
);

-- Scanned documents of folios, ScanDocDataSet.ScanDocs (sc_read_status 'N' while unread).
CREATE TABLE IF NOT EXISTS ScanDocs (
  sc_id integer PRIMARY KEY AUTOINCREMENT,
  sc_act_date datetime,
  sc_act_user varchar,
  sc_author varchar,
  sc_date_crt datetime,
  sc_date_read datetime,
  sc_date_sr datetime,
  sc_file_action varchar,
  sc_file_ind varchar,
  sc_file_no int,
  sc_folio_no int,
  sc_from varchar,
  sc_info_type varchar,
  sc_instructions varchar,
  sc_named_url varchar,
  sc_no_pages int,
  sc_read_status varchar,
  sc_ref_no varchar,
  sc_scan_date datetime,
  sc_scan_user varchar,
  sc_server varchar,
  sc_text_word varchar,
  sc_type varchar,
  sc_url varchar,
  sc_work_unit varchar
);

-- Virtual cabinets of files and folios, CabinetsDataSet (cabi_file_ind 'F' with the folio number in cabi_file_no).
CREATE TABLE IF NOT EXISTS Cabinets (
  cab_id integer PRIMARY KEY AUTOINCREMENT,
  cab_act_date datetime,
  cab_act_user varchar,
  cab_file_ind varchar,
  cab_file_no varchar,
  cab_finalised varchar,
  cab_ins_user varchar,
  cab_name varchar,
  cab_notes varchar,
  cab_sec_level varchar
);
CREATE TABLE IF NOT EXISTS Cabinet_Items (
  cabi_id integer PRIMARY KEY AUTOINCREMENT,
  cabi_act_date datetime,
  cabi_act_user varchar,
  cabi_cab_id int,
  cabi_file_ind varchar,
  cabi_file_no varchar,
  cabi_section varchar,
  cabi_sort_order int
);

-- Signed URLs handed out for folios (FoliosManager.CreateSignedURL), valid for mfs_expiry_hours from mfs_act_date.
CREATE TABLE IF NOT EXISTS Matter_Folios_Signed (
  mfs_id integer PRIMARY KEY AUTOINCREMENT,
  mfs_act_date datetime,
  mfs_act_user varchar,
  mfs_expiry_hours int,
  mfs_folio_no int,
  mfs_signed_url varchar
);

-- Stored files queued for an archive action (FoliosDataSet.FoliosArch): the DMS moves the file of storage record
-- fa_fs_id and reports the new locator, fa_status 'Passed' or 'Failed'.
CREATE TABLE IF NOT EXISTS FoliosArch (
  fa_id integer PRIMARY KEY AUTOINCREMENT,
  fa_action varchar,
  fa_act_date datetime,
  fa_act_user varchar,
  fa_fs_id int,
  fa_locator varchar,
  fa_new_locator varchar,
  fa_status varchar
);

-- The rows of the folio register as FoliosDataSet.Folios reads them: the folio, its first stored file and the
-- descriptions of its file.
CREATE VIEW IF NOT EXISTS vw_Folios AS
SELECT f.Folio_No, ifnull(s.fs_file_name, '') AS fs_file_name, ifnull(s.fs_server, '') AS fs_server,
  ifnull(s.fs_storage, '') AS fs_storage, f.mfo_act_date, f.mfo_act_user, f.mfo_archive_directory, f.mfo_author,
  f.mfo_based_on_fol_no, f.mfo_client_web_access, f.mfo_date_crt, f.mfo_date_destroyed, f.mfo_date_disclosed,
  f.mfo_date_sr, f.mfo_date_trf, f.mfo_destroyed, f.mfo_destroyed_user, f.mfo_disclosed, f.mfo_discoverable,
  f.mfo_event, f.mfo_event_task, f.mfo_event_type, f.mfo_file_ind, f.mfo_importance, f.mfo_info_type,
  f.mfo_location, f.mfo_matter, f.mfo_memo_amount, f.mfo_milestone_flag, f.mfo_orig_fol, f.mfo_orig_fol_no,
  f.mfo_part_no, f.mfo_print, f.mfo_privileged, f.mfo_ref_no, f.mfo_reg_type, f.mfo_ret_date,
  f.mfo_retention_type, f.mfo_sec_level, f.mfo_signature_status, f.mfo_status, f.mfo_time, f.mfo_to_from,
  f.mfo_type, f.mfo_ver_no, ifnull(s.fs_id, 0) AS wt_1st_fs_id, CASE WHEN s.fs_id IS NULL THEN 'N' ELSE 'Y' END AS wt_attachments,
  ifnull(substr(f.mfo_text_word7, 1, 64), '') AS wt_f_desc,
  CASE f.mfo_file_ind WHEN 'D' THEN 'Deed' WHEN 'P' THEN 'Employee' WHEN 'C' THEN 'Entity' WHEN 'M' THEN 'Matter'
    WHEN 'R' THEN 'Request' WHEN 'S' THEN 'Subject File' WHEN 'L' THEN 'Technical Library' WHEN 'Q' THEN 'New Client'
    ELSE 'Unknown File' END AS wt_file_ind_desc,
  CAST(f.mfo_matter AS text) AS wt_file_no, ifnull(ifnull(m.cma_desc, c.cm_name), '') AS wt_file_no_desc,
  ifnull(f.mfo_info_type, '') AS wt_info_desc, 0 AS wt_search_score_rank, substr(f.mfo_text_word7, 1, 255) AS wt_summary,
  ifnull(f.mfo_text_word7, '') AS wt_text, CAST(ifnull(f.mfo_ver_no, 1) AS text) AS wt_ver_no,
  'V' || ifnull(f.mfo_ver_no, 1) AS wt_version_no
FROM Matter_Folios f
LEFT JOIN Folios_Storage s ON s.fs_id = (SELECT min(fs_id) FROM Folios_Storage WHERE fs_folio_no = f.Folio_No)
LEFT JOIN Matter m ON f.mfo_file_ind = 'M' AND m.cma_matter = f.mfo_matter
LEFT JOIN Client c ON f.mfo_file_ind = 'C' AND c.cm_file_no = f.mfo_matter;

-- The stored files of folios as DmsDataSet.FolioDocument reads them: the file, its check-out and its folio.
CREATE VIEW IF NOT EXISTS vw_FolioDocument AS
SELECT s.fes_date, ifnull(s.fes_holder, '') AS fes_holder, ifnull(s.fes_location, '') AS fes_location, s.fs_act_date,
  s.fs_act_user, s.fs_checksum, s.fs_client_web_access, s.fs_file_name, s.fs_file_size, s.fs_folio_no, s.fs_id,
  s.fs_locator, s.fs_mail_attachment_count, s.fs_mail_sent_on, s.fs_server, s.fs_status, s.fs_storage, f.mfo_author,
  f.mfo_date_crt, f.mfo_file_ind, f.mfo_matter, f.mfo_sec_level, f.mfo_status, f.mfo_text_word7, f.mfo_to_from,
  CASE WHEN ifnull(s.fes_holder, '') <> '' THEN 'Y' ELSE 'N' END AS wt_checked_out,
  ifnull(ifnull(m.cma_desc, c.cm_name), '') AS wt_file_desc, '' AS wt_referred_to
FROM Folios_Storage s
JOIN Matter_Folios f ON f.Folio_No = s.fs_folio_no
LEFT JOIN Matter m ON f.mfo_file_ind = 'M' AND m.cma_matter = f.mfo_matter
LEFT JOIN Client c ON f.mfo_file_ind = 'C' AND c.cm_file_no = f.mfo_matter;

-- Bring-ups as BringUpsSearchDataSet.BringUps reads them: the open ones (wt_actioned 'N') and the actioned ones
-- kept in To_Do_List_Audit ('Y'), with what they are about (a matter 'M' or an entity 'C').
CREATE VIEW IF NOT EXISTS vw_BringUps AS
SELECT b.*, ifnull(m.cma_work_typ, '') AS Work_Type, ifnull(m.cma_desc, '') AS wt_details, '' AS wt_icon,
  ifnull(m.cma_location, '') AS wt_location, ifnull(ifnull(mc.cm_name, c.cm_name), '') AS wt_reference,
  CASE b.tdl_ref_ind WHEN 'M' THEN 'Matter' WHEN 'C' THEN 'Entity' WHEN 'D' THEN 'Deed' WHEN 'P' THEN 'Employee'
    WHEN 'R' THEN 'Request' WHEN 'S' THEN 'Subject File' WHEN 'F' THEN 'Folio' ELSE 'General' END AS wt_type
FROM (SELECT tdl_item_no, tdl_act_date, tdl_act_user, tdl_client_web_access, tdl_details, tdl_est_time, tdl_limit_date,
        tdl_nxt_act, tdl_nxt_task, tdl_officer, tdl_ol_ref, tdl_orig_limit_date, tdl_orig_officer, tdl_override_template,
        tdl_owner, tdl_priority, tdl_ref_ind, tdl_ref_no, tdl_reminder_datetime, tdl_reminder_flag, 'N' AS wt_actioned
      FROM To_Do_List
      UNION ALL
      SELECT tdl_item_no, tdl_act_date, tdl_act_user, tdl_client_web_access, tdl_details, tdl_est_time, tdl_limit_date,
        tdl_nxt_act, tdl_nxt_task, tdl_officer, tdl_ol_ref, tdl_orig_limit_date, tdl_orig_officer, tdl_override_template,
        tdl_owner, tdl_priority, tdl_ref_ind, tdl_ref_no, tdl_reminder_datetime, tdl_reminder_flag, 'Y'
      FROM To_Do_List_Audit WHERE tdl_audit_action = 'A') b
LEFT JOIN Matter m ON b.tdl_ref_ind = 'M' AND m.cma_matter = b.tdl_ref_no
LEFT JOIN Client mc ON mc.cm_client_no = m.cma_client
LEFT JOIN Client c ON b.tdl_ref_ind = 'C' AND c.cm_client_no = b.tdl_ref_no;
-- Matter work: work attributes and their values, checklists, events and tasks, Hotdocs variables,
-- template views, case plans, matter issues, matter parties and attendances, the matter archive, new-client
-- enquiries and file alerts, debt history, charge rates, system variables. Each table holds the columns of
-- the typed DataSet table that mirrors it; x_act_date is the action date a save compares and renews.
CREATE TABLE IF NOT EXISTS Work_Attribute (
  caf_ID integer PRIMARY KEY AUTOINCREMENT,
  caf_act_date datetime,
  caf_act_user varchar,
  caf_action varchar,
  caf_condition varchar,
  caf_data_type varchar,
  caf_dec_places int,
  caf_desc varchar,
  caf_field_id varchar,
  caf_help_text varchar,
  caf_init_amount decimal(15,2),
  caf_init_date datetime,
  caf_init_entity varchar,
  caf_init_value varchar,
  caf_mandatory varchar,
  caf_par_code varchar,
  caf_party varchar,
  caf_prompt varchar,
  caf_visible varchar,
  caf_work_type varchar
);
-- Attribute values of a file: ma_file_ind 'M' matter (ma_matter its number), 'Q' enquiry (its enquiry
-- number), 'C' entity (Client.cm_ID).
CREATE TABLE IF NOT EXISTS Matter_Att_Values (
  ma_ID integer PRIMARY KEY AUTOINCREMENT,
  ma_act_date datetime,
  ma_act_user varchar,
  ma_amount decimal(15,2),
  ma_caf_ID int,
  ma_date datetime,
  ma_entity varchar,
  ma_field_id varchar,
  ma_file_ind varchar,
  ma_matter int,
  ma_value varchar
);
CREATE VIEW IF NOT EXISTS VMatter_Att_Values AS
  SELECT v.*, a.caf_data_type, a.caf_party FROM Matter_Att_Values v LEFT JOIN Work_Attribute a ON a.caf_ID = v.ma_caf_ID;
CREATE TABLE IF NOT EXISTS Matter_Check_List (
  mcl_ID integer PRIMARY KEY AUTOINCREMENT,
  mcl_act_date datetime,
  mcl_act_user varchar,
  mcl_client_web_remarks varchar,
  mcl_disb decimal(15,2),
  mcl_done varchar,
  mcl_event varchar,
  mcl_fees decimal(15,2),
  mcl_file_ind varchar,
  mcl_matter int,
  mcl_remarks varchar,
  mcl_task varchar,
  mcl_type varchar
);
-- Each save of a checklist item, as it was saved (usp_ma_clh_SearchbyFileNo).
CREATE TABLE IF NOT EXISTS Matter_Check_List_His (
  clh_ID integer PRIMARY KEY AUTOINCREMENT,
  clh_mcl_ID int,
  clh_file_ind varchar,
  clh_matter int,
  clh_type varchar,
  clh_event varchar,
  clh_task varchar,
  clh_done varchar,
  clh_remarks varchar,
  clh_act_date datetime,
  clh_act_user varchar
);
CREATE TABLE IF NOT EXISTS Matter_Events (
  mpd_ID integer PRIMARY KEY AUTOINCREMENT,
  mpd_act_date datetime,
  mpd_act_usr varchar,
  mpd_auto_flag varchar,
  mpd_client_web_desc varchar,
  mpd_condition varchar,
  mpd_desc varchar,
  mpd_details7 varchar,
  mpd_event varchar,
  mpd_event_flag varchar,
  mpd_nest_event varchar,
  mpd_nest_type varchar,
  mpd_type varchar
);
CREATE TABLE IF NOT EXISTS Matter_Event_Tasks (
  met_ID integer PRIMARY KEY AUTOINCREMENT,
  met_act_date datetime,
  met_act_usr varchar,
  met_auto_flag varchar,
  met_client_web_desc varchar,
  met_desc varchar,
  met_event varchar,
  met_mandatory varchar,
  met_script varchar,
  met_task varchar,
  met_type varchar
);
CREATE TABLE IF NOT EXISTS Hotdocs_Variables (
  hdv_id integer PRIMARY KEY AUTOINCREMENT,
  hdv_act_date datetime,
  hdv_act_user varchar,
  hdv_app_variable varchar,
  hdv_app_variable_description varchar,
  hdv_app_variable_options varchar,
  hdv_app_variable_repeat_field varchar,
  hdv_app_variable_type varchar,
  hdv_directive varchar,
  hdv_import varchar,
  hdv_template varchar,
  hdv_variable varchar
);
-- System variables of templates: the directive srvsys_getdata evaluates (an attribute field id of the file,
-- or a column of its matter or client) and the prompt shown when it has no value.
CREATE TABLE IF NOT EXISTS ZSysVar (
  zsv_variable varchar PRIMARY KEY,
  zsv_description varchar,
  zsv_directive varchar,
  zsv_warning_prompt varchar
);
CREATE TABLE IF NOT EXISTS Template_View (
  tv_id integer PRIMARY KEY AUTOINCREMENT,
  tv_act_date datetime,
  tv_act_user varchar,
  tv_directive varchar,
  tv_event varchar,
  tv_group varchar,
  tv_hidden varchar,
  tv_label varchar,
  tv_resource_types varchar,
  tv_seq int,
  tv_system_types varchar,
  tv_template varchar,
  tv_template_mtm varchar,
  tv_variable varchar
);
-- Case plans: the framework of a template, and the actions taken on a matter.
CREATE TABLE IF NOT EXISTS Framework (
  cf_id integer PRIMARY KEY AUTOINCREMENT,
  cf_act_date datetime,
  cf_act_user varchar,
  cf_action_type varchar,
  cf_action_value varchar,
  cf_allow_bup varchar,
  cf_blue_print_type varchar,
  cf_bup_days int,
  cf_bup_details varchar,
  cf_bup_event varchar,
  cf_bup_task varchar,
  cf_bup_template varchar,
  cf_colour1 varchar,
  cf_colour2 varchar,
  cf_desc varchar,
  cf_details_code varchar,
  cf_display_dir1 varchar,
  cf_display_dir2 varchar,
  cf_display_var1 varchar,
  cf_display_var2 varchar,
  cf_document_dir varchar,
  cf_document_var varchar,
  cf_expanded varchar,
  cf_header varchar,
  cf_header_type varchar,
  cf_sub_type varchar,
  cf_template varchar,
  cf_type varchar,
  cf_update1 varchar,
  cf_update2 varchar,
  cf_update_dir1 varchar,
  cf_update_dir2 varchar,
  cf_update_var1 varchar,
  cf_update_var2 varchar
);
CREATE TABLE IF NOT EXISTS Action (
  cp_id integer PRIMARY KEY AUTOINCREMENT,
  cp_act_date datetime,
  cp_act_user varchar,
  cp_action_value varchar,
  cp_bup_item_no varchar,
  cp_details_code varchar,
  cp_matter_no int,
  cp_option varchar,
  cp_other varchar,
  cp_outcome_comment varchar,
  cp_sub_type varchar,
  cp_type varchar,
  cp_variable varchar
);
CREATE TABLE IF NOT EXISTS Matter_Issues (
  mis_issue_no integer PRIMARY KEY AUTOINCREMENT,
  mis_act_date datetime,
  mis_act_user varchar,
  mis_action varchar,
  mis_date datetime,
  mis_details varchar,
  mis_matter_no int,
  mis_status varchar,
  mis_status_date datetime,
  mis_summary varchar,
  mis_type varchar
);
-- Each saved state of a matter issue (mis_ID its own key); a review (srvupd_matter_issues1) adds one too.
CREATE TABLE IF NOT EXISTS Matter_Issue_His (
  mis_ID integer PRIMARY KEY AUTOINCREMENT,
  mis_issue_no int,
  mis_act_date datetime,
  mis_act_user varchar,
  mis_action varchar,
  mis_date datetime,
  mis_details varchar,
  mis_matter_no int,
  mis_status varchar,
  mis_status_date datetime,
  mis_summary varchar,
  mis_type varchar,
  mis_review_date datetime
);
-- Matter parties, PartyDataSet.VMatterParty1 (cmp_party_ind 'M' a matter's party).
CREATE TABLE IF NOT EXISTS VMatterParty1 (
  cmp_ID integer PRIMARY KEY AUTOINCREMENT,
  cmp_act_date datetime,
  cmp_act_usr varchar,
  cmp_matter int,
  cmp_party_ind varchar,
  cmp_person varchar,
  cmp_remarks varchar,
  cmp_type varchar
);
-- People invited to attend to a matter, MatterAttendancesDataSet.Matter_Attendances.
CREATE TABLE IF NOT EXISTS Matter_Attendances (
  cmat_id integer PRIMARY KEY AUTOINCREMENT,
  cmat_act_date datetime,
  cmat_act_user varchar,
  cmat_matter int,
  cmat_person varchar,
  cmat_remarks varchar,
  cmat_status varchar,
  cmat_status_date datetime
);
-- Archived (purged) matters, MatterArchiveDataSet.ArchiveMatters; the archive index of live matters is in
-- Matter (cma_arch_no, cma_location, cma_destroy_date...).
CREATE TABLE IF NOT EXISTS ArchiveMatters (
  cmv_matter int PRIMARY KEY,
  cmv_act_date datetime,
  cmv_act_usr varchar,
  cmv_arch_no int,
  cmv_client varchar,
  cmv_date_arc datetime,
  cmv_date_cl datetime,
  cmv_date_op datetime,
  cmv_desc varchar,
  cmv_destroy_date datetime,
  cmv_destroy_date_actual datetime,
  cmv_image_ref varchar,
  cmv_location varchar,
  cmv_missing varchar,
  cmv_no_parts int,
  cmv_office varchar,
  cmv_review_date datetime
);
CREATE TABLE IF NOT EXISTS NewClient (
  nce_id integer PRIMARY KEY AUTOINCREMENT,
  nce_act_date datetime,
  nce_act_user varchar,
  nce_appointment_calendar varchar,
  nce_appointment_id varchar,
  nce_author varchar,
  nce_client varchar,
  nce_country varchar,
  nce_country_code varchar,
  nce_decline_remarks varchar,
  nce_details varchar,
  nce_email varchar,
  nce_enq_inj_party varchar,
  nce_enq_no int UNIQUE,
  nce_est_fees decimal(15,2),
  nce_first_names varchar,
  nce_gender varchar,
  nce_ins_date datetime,
  nce_ins_user varchar,
  nce_interview_assigned varchar,
  nce_interview_date datetime,
  nce_interview_remarks varchar,
  nce_matter int,
  nce_mobile_phone_number varchar,
  nce_phone_number varchar,
  nce_post_code varchar,
  nce_proceed varchar,
  nce_refer_code varchar,
  nce_refer_remarks varchar,
  nce_refer_type varchar,
  nce_referred_to varchar,
  nce_state varchar,
  nce_status varchar,
  nce_status_date datetime,
  nce_street_address varchar,
  nce_street_address_extra_info varchar,
  nce_suburb varchar,
  nce_surname varchar,
  nce_title varchar,
  nce_type varchar,
  nce_wit varchar,
  nce_work_unit varchar
);
-- Enquiries with the descriptions of their codes (parameters NT type, NS status, WU work unit, RC referral
-- code) and of the people they name.
CREATE VIEW IF NOT EXISTS VNew_Client_Enquiry AS
  SELECT n.*, c.cm_name AS w_client_name, t.Par_Descript AS Type_Desc, s.Par_Descript AS Status_Desc,
    w.Par_Descript AS Work_Unit_Desc, w.par_details_1 AS Work_Unit_Mask, n.nce_refer_type AS Referred_By_Type,
    CASE n.nce_refer_type WHEN 'I' THEN rr.re_descript WHEN 'X' THEN rc.cm_name ELSE rp.Par_Descript END AS Referred_By_Desc,
    a.re_descript AS Author_Name
  FROM NewClient n
  LEFT JOIN Client c ON c.cm_client_no = n.nce_client
  LEFT JOIN Parameters t ON t.Par_Type = 'NT' AND t.Par_Code = n.nce_type
  LEFT JOIN Parameters s ON s.Par_Type = 'NS' AND s.Par_Code = n.nce_status
  LEFT JOIN Parameters w ON w.Par_Type = 'WU' AND w.Par_Code = n.nce_work_unit
  LEFT JOIN Parameters rp ON rp.Par_Type = 'RC' AND rp.Par_Code = n.nce_refer_code
  LEFT JOIN Resources rr ON rr.re_res_no = n.nce_refer_code
  LEFT JOIN Client rc ON rc.cm_client_no = n.nce_refer_code
  LEFT JOIN Resources a ON a.re_res_no = n.nce_author;
CREATE TABLE IF NOT EXISTS FileAlerts (
  al_id integer PRIMARY KEY AUTOINCREMENT,
  al_act_date datetime,
  al_act_user varchar,
  al_details varchar,
  al_file_ind varchar,
  al_file_no int
);
-- Transactions of a debt collection matter (mdh_type 'D' the debt, 'P' a payment, 'I' interest, 'F' fees).
CREATE TABLE IF NOT EXISTS DebtHistory (
  mdh_id integer PRIMARY KEY AUTOINCREMENT,
  mdh_act_date datetime,
  mdh_act_user varchar,
  mdh_amount decimal(15,2),
  mdh_audit_no int,
  mdh_collection_fees decimal(15,2),
  mdh_date datetime,
  mdh_details varchar,
  mdh_matter int,
  mdh_pno int,
  mdh_ref_no varchar,
  mdh_type varchar,
  mdh_ybd datetime
);
CREATE TABLE IF NOT EXISTS ChargeRates (
  mrc_id integer PRIMARY KEY AUTOINCREMENT,
  mrc_act_code varchar,
  mrc_act_date datetime,
  mrc_act_user varchar,
  mrc_date datetime,
  mrc_old_rate decimal(15,2),
  mrc_old_scale_rate decimal(15,2),
  mrc_old_scale_rate_extra decimal(15,2),
  mrc_rate decimal(15,2),
  mrc_remarks varchar,
  mrc_res_type varchar,
  mrc_scale varchar,
  mrc_scale_rate decimal(15,2),
  mrc_scale_rate_extra decimal(15,2),
  mrc_unit varchar
);
-- The archive index (MatterArchiveDataSet.ArchiveIndex): archived live matters (Matter with an archive number)
-- and purged ones (ArchiveMatters, mai_purged 'Y').
CREATE VIEW IF NOT EXISTS VMatter_Archive_Index AS
  SELECT m.cma_matter AS mai_matter, m.cma_desc AS mai_desc, m.cma_client AS mai_client, c.cm_name AS mai_client_name,
    CAST(m.cma_arch_no AS int) AS mai_arch_no, m.cma_location AS mai_location, m.cma_office AS mai_office, m.cma_date_cl AS mai_date_cl,
    m.cma_destroy_date AS mai_destroy_date, m.cma_destroy_date_actual AS mai_destroy_date_actual, m.cma_missing AS mai_missing,
    'N' AS mai_purged
  FROM Matter m LEFT JOIN Client c ON c.cm_client_no = m.cma_client WHERE ifnull(m.cma_arch_no, '') NOT IN ('', '0')
  UNION ALL
  SELECT a.cmv_matter, a.cmv_desc, a.cmv_client, c.cm_name, a.cmv_arch_no, a.cmv_location, a.cmv_office, a.cmv_date_cl,
    a.cmv_destroy_date, a.cmv_destroy_date_actual, a.cmv_missing, 'Y'
  FROM ArchiveMatters a LEFT JOIN Client c ON c.cm_client_no = a.cmv_client;
-- Resources, security, system and general: resource skills, budget days, targets, unavailability,
-- favourites, contacts and prior passwords; security records and program runs; distribution lists and processing
-- options; menus, modules, programs with their parameters and layouts, user-defined queries; service templates;
-- test modules, cases and results; the process and system logs, context help and the audit trail.
-- Skills (attributes) of resources, ResAttributesDataSet.Resource_Attr.
CREATE TABLE IF NOT EXISTS Resource_Attr (
  rea_ID integer PRIMARY KEY AUTOINCREMENT,
  rea_act_date datetime,
  rea_act_user varchar,
  rea_attr varchar,
  rea_date datetime,
  rea_remarks varchar,
  rea_res_no varchar,
  rea_type varchar
);

-- The firm's budget working days per period (1 to 13) of a financial year (rd_ybd), ResDaysDataSet.Resource_Days.
CREATE TABLE IF NOT EXISTS Resource_Days (
  rd_ID integer PRIMARY KEY AUTOINCREMENT,
  rd_act_date datetime,
  rd_act_usr varchar,
  rd_bfwip_pc decimal,
  rd_bud varchar,
  rd_days_1 int,
  rd_days_10 int,
  rd_days_11 int,
  rd_days_12 int,
  rd_days_13 int,
  rd_days_2 int,
  rd_days_3 int,
  rd_days_4 int,
  rd_days_5 int,
  rd_days_6 int,
  rd_days_7 int,
  rd_days_8 int,
  rd_days_9 int,
  rd_days_debtors decimal,
  rd_days_wip decimal,
  rd_default_leave int,
  rd_default_units decimal,
  rd_default_wo int,
  rd_first_day_1 datetime,
  rd_first_day_10 datetime,
  rd_first_day_11 datetime,
  rd_first_day_12 datetime,
  rd_first_day_13 datetime,
  rd_first_day_2 datetime,
  rd_first_day_3 datetime,
  rd_first_day_4 datetime,
  rd_first_day_5 datetime,
  rd_first_day_6 datetime,
  rd_first_day_7 datetime,
  rd_first_day_8 datetime,
  rd_first_day_9 datetime,
  rd_workdone_pc decimal,
  rd_ybd datetime
);

-- Budgets (targets) of a resource for a financial year, ResTargetsDataSet.Resource_Targets.
CREATE TABLE IF NOT EXISTS Resource_Targets (
  rt_ID integer PRIMARY KEY AUTOINCREMENT,
  rt_act_date datetime,
  rt_act_rate decimal,
  rt_act_usr varchar,
  rt_bfwip_pc decimal,
  rt_billing_template varchar,
  rt_fixed varchar,
  rt_gno_days int,
  rt_gtarget decimal,
  rt_gtotal_units decimal,
  rt_no_days_1 int,
  rt_no_days_10 int,
  rt_no_days_11 int,
  rt_no_days_12 int,
  rt_no_days_13 int,
  rt_no_days_2 int,
  rt_no_days_3 int,
  rt_no_days_4 int,
  rt_no_days_5 int,
  rt_no_days_6 int,
  rt_no_days_7 int,
  rt_no_days_8 int,
  rt_no_days_9 int,
  rt_op_wip decimal,
  rt_rate decimal,
  rt_res_no varchar,
  rt_target_1 decimal,
  rt_target_10 decimal,
  rt_target_11 decimal,
  rt_target_12 decimal,
  rt_target_13 decimal,
  rt_target_2 decimal,
  rt_target_3 decimal,
  rt_target_4 decimal,
  rt_target_5 decimal,
  rt_target_6 decimal,
  rt_target_7 decimal,
  rt_target_8 decimal,
  rt_target_9 decimal,
  rt_total_units_1 decimal,
  rt_total_units_10 decimal,
  rt_total_units_11 decimal,
  rt_total_units_12 decimal,
  rt_total_units_13 decimal,
  rt_total_units_2 decimal,
  rt_total_units_3 decimal,
  rt_total_units_4 decimal,
  rt_total_units_5 decimal,
  rt_total_units_6 decimal,
  rt_total_units_7 decimal,
  rt_total_units_8 decimal,
  rt_total_units_9 decimal,
  rt_units_1 decimal,
  rt_units_10 decimal,
  rt_units_11 decimal,
  rt_units_12 decimal,
  rt_units_13 decimal,
  rt_units_2 decimal,
  rt_units_3 decimal,
  rt_units_4 decimal,
  rt_units_5 decimal,
  rt_units_6 decimal,
  rt_units_7 decimal,
  rt_units_8 decimal,
  rt_units_9 decimal,
  rt_wip_1 decimal,
  rt_wip_10 decimal,
  rt_wip_11 decimal,
  rt_wip_12 decimal,
  rt_wip_13 decimal,
  rt_wip_2 decimal,
  rt_wip_3 decimal,
  rt_wip_4 decimal,
  rt_wip_5 decimal,
  rt_wip_6 decimal,
  rt_wip_7 decimal,
  rt_wip_8 decimal,
  rt_wip_9 decimal,
  rt_wo_pc_1 decimal,
  rt_wo_pc_10 decimal,
  rt_wo_pc_11 decimal,
  rt_wo_pc_12 decimal,
  rt_wo_pc_13 decimal,
  rt_wo_pc_2 decimal,
  rt_wo_pc_3 decimal,
  rt_wo_pc_4 decimal,
  rt_wo_pc_5 decimal,
  rt_wo_pc_6 decimal,
  rt_wo_pc_7 decimal,
  rt_wo_pc_8 decimal,
  rt_wo_pc_9 decimal,
  rt_workdone_pc decimal,
  rt_ybd datetime
);

-- Days a resource is unavailable (leave) in a period of a financial year,
-- ResUnavailabilityDataSet.Resource_Unavailability.
CREATE TABLE IF NOT EXISTS Resource_Unavailability (
  ru_ID integer PRIMARY KEY AUTOINCREMENT,
  ru_act_date datetime,
  ru_act_usr varchar,
  ru_date_from datetime,
  ru_date_to datetime,
  ru_days decimal,
  ru_pno int,
  ru_remarks varchar,
  ru_res_no varchar,
  ru_type varchar,
  ru_ybd datetime
);

-- A resource's favourites (files, programs, queries, web sites, saved searches) in their order,
-- FavouritesDataSet.VFavourites.
CREATE TABLE IF NOT EXISTS Favourites (
  fav_id integer PRIMARY KEY AUTOINCREMENT,
  fav_act_date datetime,
  fav_act_user varchar,
  fav_auto_open varchar,
  fav_desc varchar,
  fav_file_ind varchar,
  fav_file_no varchar,
  fav_order int,
  fav_proc_no varchar,
  fav_program varchar,
  fav_res_no varchar,
  fav_sss_id varchar,
  fav_type varchar,
  fav_website varchar
);

-- The client contacts of (confidential) resources, ResListDataSet.ResList.
CREATE TABLE IF NOT EXISTS ResList (
  rel_id integer PRIMARY KEY AUTOINCREMENT,
  rel_act_date datetime,
  rel_act_user varchar,
  rel_client_no varchar,
  rel_contact_type varchar,
  rel_res_no varchar
);

-- The passwords (hashes) a resource had before, with the day they were set (srvre_prior_passwords).
CREATE TABLE IF NOT EXISTS PriorPasswords (
  re_res_no varchar NOT NULL,
  re_password varchar,
  re_date_pwc datetime
);

-- Security records of resources (sec_user_id). sec_type '0': the Windows login (sec_program, domain\user or
-- user@domain); '1': the default user whose records apply too (sec_program); 'N': no login; 'U': the user matter
-- (sec_program); 'Z': an option (sec_program); 'A': a licensed module seat (sec_label); 'P': a program the user may
-- run (sec_program, a prg_code; sec_enquiry 'Y' for enquiry only); 'S': a matter security level the user may see
-- (sec_program, a cma_sec_level; fn_GetSecurityClass). Searches return the default user in sec_def_user.
CREATE TABLE IF NOT EXISTS Security (
  sec_ID integer PRIMARY KEY AUTOINCREMENT,
  sec_act_date datetime,
  sec_act_user varchar,
  sec_def_user varchar,
  sec_enquiry varchar,
  sec_label varchar,
  sec_program varchar,
  sec_type varchar,
  sec_user_id varchar
);

-- Program runs (SecurityManager.AddProgramRunLog), SecurityDataSet.Program_Run_Log.
CREATE TABLE IF NOT EXISTS Program_Run_Log (
  prl_act_user varchar,
  prl_computer_name varchar,
  prl_desc varchar,
  prl_domain varchar,
  prl_end_date datetime,
  prl_net_user_name varchar,
  prl_prog_code varchar,
  prl_sql varchar,
  prl_start_date datetime,
  prl_type varchar,
  prl_version varchar
);

-- 0 and 1 as bit values: a procedure that answers a yes/no question selects its answer from here, so that it
-- comes back typed as bit (an expression column would come back as int).
CREATE TABLE IF NOT EXISTS Bit_Values (bit_value bit PRIMARY KEY);
INSERT OR IGNORE INTO Bit_Values VALUES (0), (1);

-- Distribution lists: the users (dl_userid) that a type of message (dl_type) goes to, as To, Cc or Bcc (dl_to_ind),
-- DistributionListDataSet.DistributionList.
CREATE TABLE IF NOT EXISTS Distribution_List (
  dl_ID integer PRIMARY KEY AUTOINCREMENT,
  dl_act_date datetime,
  dl_to_ind varchar,
  dl_type varchar,
  dl_userid varchar
);

-- The processing options of the srvsys_zzm* procedures (ParametersManager.Get*Options), one row per option: its
-- group (ACCT, BANK, COMPANY, MARKETING, MATTER, MISC, OFFICE, PAYROLL, WP), the bank, company or office it belongs
-- to ('' for the firm), its name as the procedure returns it (w_...) and its value.
CREATE TABLE IF NOT EXISTS Processing_Options (
  po_group varchar NOT NULL,
  po_key varchar NOT NULL,
  po_name varchar NOT NULL,
  po_value varchar,
  po_act_user varchar,
  po_act_date datetime,
  PRIMARY KEY (po_group, po_key, po_name)
);

-- Menu entries: program mnu_prg_code in module mnu_module of menu mnu_menu, in order, MenusDataSet.ZMenus.
CREATE TABLE IF NOT EXISTS ZMenus (
  mnu_ID integer PRIMARY KEY AUTOINCREMENT,
  mnu_act_date datetime,
  mnu_act_user varchar,
  mnu_hidden varchar,
  mnu_menu varchar,
  mnu_module varchar,
  mnu_order int,
  mnu_prg_code varchar
);

-- Modules of a menu (mod_menu), a tree through mod_parent, ModulesDataSet.ZModules.
CREATE TABLE IF NOT EXISTS ZModules (
  mod_id integer PRIMARY KEY AUTOINCREMENT,
  mod_act_date datetime,
  mod_act_user varchar,
  mod_application varchar,
  mod_code varchar,
  mod_image int,
  mod_internal varchar,
  mod_menu varchar,
  mod_module varchar,
  mod_order int,
  mod_parent varchar,
  mod_prg_code varchar
);

-- Programs (prg_code) with their titles, user type and options, ProgramsDataSet.Programs.
CREATE TABLE IF NOT EXISTS Programs (
  prg_ID integer PRIMARY KEY AUTOINCREMENT,
  prg_act_date datetime,
  prg_act_user varchar,
  prg_code varchar,
  prg_help varchar,
  prg_image varchar,
  prg_internal varchar,
  prg_options varchar,
  prg_password varchar,
  prg_program varchar,
  prg_select varchar,
  prg_title varchar,
  prg_type varchar,
  prg_user varchar
);

-- The parameters (prompts) of a program or a user-defined query (pp_prg_code), ProgramsDataSet.ProgramParameters
-- and QueryDataset.QueryParameters.
CREATE TABLE IF NOT EXISTS ProgramParameters (
  pp_ID integer PRIMARY KEY AUTOINCREMENT,
  pp_act_date datetime,
  pp_act_user varchar,
  pp_default varchar,
  pp_help varchar,
  pp_label varchar,
  pp_options varchar,
  pp_order varchar,
  pp_prg_code varchar,
  pp_token varchar,
  pp_type varchar
);

-- The saved screen layout of a program, ProgramsDataSet.ProgramLayout.
CREATE TABLE IF NOT EXISTS ProgramLayout (
  pl_code varchar PRIMARY KEY,
  pl_act_date datetime,
  pl_act_user varchar,
  pl_layout varchar
);

-- User-defined queries: SQL with its prompts (ProgramParameters under qp_proc_no), QueryDataset.UserQuery.
CREATE TABLE IF NOT EXISTS UserQuery (
  qp_id integer PRIMARY KEY AUTOINCREMENT,
  qp_act_date datetime,
  qp_act_user varchar,
  qp_auto_height varchar,
  qp_description varchar,
  qp_format_data varchar,
  qp_group varchar,
  qp_menu varchar,
  qp_menu_header varchar,
  qp_options varchar,
  qp_password varchar,
  qp_powerBi_navigation_view varchar,
  qp_proc_no varchar,
  qp_prompt_parameters varchar,
  qp_sql varchar,
  qp_title varchar,
  qp_website_view varchar
);

-- Service templates: the default units and expense type of a service code, ServiceTemplateDataSet.ServiceTemplates.
CREATE TABLE IF NOT EXISTS ServiceTemplates (
  sdt_ID integer PRIMARY KEY AUTOINCREMENT,
  sdt_act_date datetime,
  sdt_base varchar,
  sdt_code varchar,
  sdt_est_units decimal,
  sdt_exp_type varchar,
  sdt_par_type varchar,
  sdt_remarks varchar
);

-- Test modules, cases, their parameters and results (TestManager), as TestDataSet names them.
CREATE TABLE IF NOT EXISTS test_modules (
  module_id integer PRIMARY KEY AUTOINCREMENT,
  module_desc varchar,
  module_name varchar
);

CREATE TABLE IF NOT EXISTS test_cases (
  case_id integer PRIMARY KEY AUTOINCREMENT,
  case_desc varchar,
  case_manager varchar,
  case_name varchar,
  case_order int,
  case_program varchar,
  case_type varchar,
  module_id int
);

CREATE TABLE IF NOT EXISTS test_parameters (
  parameter_id integer PRIMARY KEY AUTOINCREMENT,
  case_id int,
  parameter_name varchar,
  parameter_type varchar,
  parameter_value varchar
);

CREATE TABLE IF NOT EXISTS test_results (
  case_id int,
  result_command varchar,
  result_end_time datetime,
  result_error_text varchar,
  result_return_value varchar,
  result_start_time datetime,
  result_success_ind varchar,
  result_id integer PRIMARY KEY AUTOINCREMENT
);

-- The process log (SystemManager.InsertLog): lines of text from a user, with the time.
CREATE TABLE IF NOT EXISTS Process_Log (
  pl_id integer PRIMARY KEY AUTOINCREMENT,
  pl_userid varchar,
  pl_text varchar,
  pl_date datetime
);

-- The system log (SystemManager.InsertSystemLogMessage): application, data type, item id, action, message, flag.
CREATE TABLE IF NOT EXISTS System_Log (
  sl_id integer PRIMARY KEY AUTOINCREMENT,
  sl_application varchar,
  sl_data_type varchar,
  sl_item_id int,
  sl_action varchar,
  sl_details varchar,
  sl_flag varchar,
  sl_date datetime,
  sl_user varchar
);

-- The help topic of each form of the desktop client, ContextHelpDataSet.ContextHelp.
CREATE TABLE IF NOT EXISTS ContextHelp (
  hlp_form varchar PRIMARY KEY,
  hlp_topic varchar
);

-- The audit trail (GeneralManager.GetAuditTrail): one row per change of a field of a record of an audited table
-- (lm_audit 'Y' in ZLM_Properties): the table, the record's id (or key), when, who, the action, the field and its
-- values before and after.
CREATE TABLE IF NOT EXISTS AuditTrail (
  at_audit_id integer PRIMARY KEY AUTOINCREMENT,
  at_table varchar NOT NULL,
  at_id int,
  at_key varchar,
  at_date datetime,
  at_user varchar,
  at_action varchar,
  at_field varchar,
  at_old_value varchar,
  at_new_value varchar
);

-- Accounting and assets, from here to the end: the asset register, standing journals, creditor vouchers,
-- the matter trust ledger and its controlled funds, requisitions, the system log, receipts, bank deposit listings,
-- investments, bills, instalments and the debtors ledger. x_act_date is the action date a save compares and renews.

-- The fixed-asset register (AssetsDataSet: Assets, Purchase, Sale, and Depreciation as JournalManager's SQL names it,
-- Asset_dep).
CREATE TABLE IF NOT EXISTS Assets (
  as_ID integer PRIMARY KEY AUTOINCREMENT,
  as_act_date datetime,
  as_act_usr varchar,
  as_as_gl_acct varchar,
  as_asset_no varchar NOT NULL UNIQUE,
  as_bc_no varchar,
  as_co varchar,
  as_date_warranty datetime,
  as_dep_gl_acct varchar,
  as_dep_meth varchar,
  as_dep_rate decimal(15,4),
  as_desc varchar,
  as_dlv varchar,
  as_fault_contact varchar,
  as_ins_policy varchar,
  as_insure_date datetime,
  as_insurer varchar,
  as_location varchar,
  as_min_dep_v decimal(15,2),
  as_model_no varchar,
  as_parent varchar,
  as_part_no varchar,
  as_policy_details varchar,
  as_reg_no varchar,
  as_replacement_date datetime,
  as_sdesc varchar,
  as_serial_no varchar,
  as_type varchar,
  as_warranty varchar
);

CREATE TABLE IF NOT EXISTS Asset_Purchase (
  asp_id integer PRIMARY KEY AUTOINCREMENT,
  asp_act_date datetime,
  asp_act_usr varchar,
  asp_asset_no varchar,
  asp_purch_da datetime,
  asp_purch_fr varchar,
  asp_purch_pr decimal(15,2)
);

CREATE TABLE IF NOT EXISTS Asset_Sale (
  ass_id integer PRIMARY KEY AUTOINCREMENT,
  ass_acct_dep decimal(15,2),
  ass_act_date datetime,
  ass_act_usr varchar,
  ass_asset_no varchar,
  ass_cost_pr decimal(15,2),
  ass_rec_dep decimal(15,2),
  ass_sale_pol decimal(15,2),
  ass_sold_da datetime,
  ass_sold_pr decimal(15,2),
  ass_sold_to varchar
);

CREATE TABLE IF NOT EXISTS Asset_dep (
  asd_ID integer PRIMARY KEY AUTOINCREMENT,
  asd_act_date datetime,
  asd_act_usr varchar,
  asd_asset_no varchar,
  asd_audit_no int,
  asd_date datetime,
  asd_date_fr datetime,
  asd_dep decimal(15,2),
  asd_jrnl_no varchar,
  asd_nar varchar,
  asd_pno int,
  asd_reversal_asd_id int,
  asd_ybd datetime
);

-- Standing GL journals, StandingJournalDataSet.Journal (headers, glsh_*) and .Transactions (their lines, glsjt_*).
CREATE TABLE IF NOT EXISTS Standing_Journal (
  glsh_ID integer PRIMARY KEY AUTOINCREMENT,
  glsh_act_date datetime,
  glsh_act_user varchar,
  glsh_amountc decimal(15,2),
  glsh_amountd decimal(15,2),
  glsh_basis varchar,
  glsh_date_fi datetime,
  glsh_date_lc datetime,
  glsh_date_re datetime,
  glsh_date_st datetime,
  glsh_freq int,
  glsh_freq_ind varchar,
  glsh_jrnl_no varchar NOT NULL UNIQUE,
  glsh_nar varchar,
  glsh_ref_no varchar,
  glsh_remarks varchar
);

CREATE TABLE IF NOT EXISTS Standing_Journal_Trans (
  glsjt_ID integer PRIMARY KEY AUTOINCREMENT,
  glsjt_acct_no varchar,
  glsjt_act_date datetime,
  glsjt_act_user varchar,
  glsjt_amount decimal(15,2),
  glsjt_jrnl_no varchar,
  glsjt_mv_code varchar
);

-- Creditor vouchers, AccountsPayableDataSet.Voucher: csp_id is the voucher number (sequence VN), which the callers use
-- as the voucher's id; csp_chq_no is the cheque (or direct deposit run) that paid it, 0 while unpaid; csp_hold 'Y'
-- holds it from payment runs.
CREATE TABLE IF NOT EXISTS Voucher (
  csp_id integer PRIMARY KEY,
  csp_abn varchar,
  csp_act_date datetime,
  csp_act_usr varchar,
  csp_amount decimal(15,2),
  csp_analysis varchar,
  csp_bank_no varchar,
  csp_chq_no int NOT NULL DEFAULT 0,
  csp_client varchar,
  csp_date datetime,
  csp_details varchar,
  csp_due_dat datetime,
  csp_gst_paid decimal(15,2),
  csp_manual varchar,
  csp_particulars varchar,
  csp_payee varchar,
  csp_ref_no varchar,
  csp_reference varchar,
  csp_tax_file_no varchar,
  csp_voucher int,
  csp_office varchar,
  csp_hold varchar NOT NULL DEFAULT 'N',
  csp_paid_date datetime,
  csp_paid_amount decimal(15,2),
  csp_db_run int
);

-- The allocations of a voucher, AccountsPayableDataSet.Allocations (to a matter, a matter's trust fund or a GL account).
CREATE TABLE IF NOT EXISTS Voucher_Allocations (
  payd_ID integer PRIMARY KEY AUTOINCREMENT,
  payd_act_dat datetime,
  payd_act_usr varchar,
  payd_amount decimal(15,2),
  payd_audit_no int,
  payd_bank_no varchar,
  payd_date datetime,
  payd_details varchar,
  payd_exp_typ varchar,
  payd_fund_no varchar,
  payd_gl_acct varchar,
  payd_gst_paid decimal(15,2),
  payd_matter int,
  payd_min int,
  payd_od_ind varchar,
  payd_pno int,
  payd_po_id int,
  payd_reduce_amt decimal(15,2),
  payd_reduce_mc_id int,
  payd_ref_no varchar,
  payd_tr_type varchar,
  payd_voucher int,
  payd_ybd datetime
);

-- Matter trust ledger, MatterTrustFundsDataSet.History: receipts are credits (negative mt_amount), payments debits
-- (positive), so a matter's balance is negative while it holds money and positive when overdrawn; mt_cl_date is when
-- a receipt's funds clear.
CREATE TABLE IF NOT EXISTS Trust_History (
  mt_ID integer PRIMARY KEY AUTOINCREMENT,
  mt_act_date datetime,
  mt_act_user varchar,
  mt_amount decimal(15,2),
  mt_audit_no int,
  mt_bnk_bal decimal(15,2),
  mt_bnk_no varchar,
  mt_cl_date datetime,
  mt_date datetime,
  mt_db_acct varchar,
  mt_db_bank varchar,
  mt_db_br varchar,
  mt_db_name varchar,
  mt_flag varchar,
  mt_fund_no varchar,
  mt_gst decimal(15,2),
  mt_jrnl_no varchar,
  mt_matter int,
  mt_mrn varchar,
  mt_name varchar,
  mt_nar varchar,
  mt_person_no varchar,
  mt_pno int,
  mt_ref_no varchar,
  mt_source_no int,
  mt_sys varchar,
  mt_tr_type varchar,
  mt_trt_bal decimal(15,2),
  mt_voucher int,
  mt_ybd datetime
);

-- Controlled (uncleared) trust funds per matter and fund: the amount not yet cleared and the date it clears
-- (TrustManager.FundClearance).
CREATE TABLE IF NOT EXISTS Trust_Control (
  mtc_matter int NOT NULL,
  mtc_fund_no varchar NOT NULL,
  mtc_amount decimal(15,2) NOT NULL DEFAULT 0,
  mtc_cl_date datetime,
  PRIMARY KEY (mtc_matter, mtc_fund_no)
);

-- Trust requisitions, RequisitionDataSet.Requisition (keyed by the voucher number they reserve); a requisition
-- is paid once tr_pay_date is set. tr_folio_no links it to its folio (usp_ma_trf_Update).
CREATE TABLE IF NOT EXISTS Requisition (
  tr_voucher_no integer PRIMARY KEY,
  tr_abn_no varchar,
  tr_act_date datetime,
  tr_act_user varchar,
  tr_amount decimal(15,2),
  tr_bank_no varchar,
  tr_date_required datetime,
  tr_db_analysis varchar,
  tr_db_particulars varchar,
  tr_db_reference varchar,
  tr_details varchar,
  tr_disb_code varchar,
  tr_fund_no varchar,
  tr_gst decimal(15,2),
  tr_ins_date datetime,
  tr_ins_usr varchar,
  tr_instructions varchar,
  tr_matter_no int,
  tr_media varchar,
  tr_min int,
  tr_pay_date datetime,
  tr_pay_usr varchar,
  tr_payee varchar,
  tr_person_id varchar,
  tr_reduce_mc_id int,
  tr_reduce_to decimal(15,2),
  tr_ref_no varchar,
  tr_tax_file_no varchar,
  tr_type varchar,
  tr_folio_no int
);


-- Cash receipts, AccountsReceivableDataSet.Receipt: csr_rec_no is the receipt's transaction number (sequence CS),
-- csr_prec_no the printed receipt's number; csr_bdl_id the bank deposit listing that banked it, csr_db_run the
-- direct debit run that collects it (media 'D'), csr_reversed 'Y' once reversed.
CREATE TABLE IF NOT EXISTS Receipt (
  csr_id integer PRIMARY KEY AUTOINCREMENT,
  csr_act_date datetime,
  csr_act_usr varchar,
  csr_amount decimal(15,2),
  csr_bank_no varchar,
  csr_chq_bank varchar,
  csr_chq_loc varchar,
  csr_cl_date datetime,
  csr_client varchar,
  csr_date datetime,
  csr_drawer varchar,
  csr_media varchar,
  csr_office varchar,
  csr_prec_no int,
  csr_proc varchar,
  csr_rec_no int,
  csr_recd_fr varchar,
  csr_rpf varchar,
  csr_audit_no int,
  csr_bdl_id int,
  csr_db_run int,
  csr_reversed varchar NOT NULL DEFAULT 'N'
);

-- The allocations of a receipt, AccountsReceivableDataSet.Allocations (to a matter's trust fund, a bill, a GL account
-- or an investment), with the receipt's bank and transaction number.
CREATE TABLE IF NOT EXISTS Receipt_Allocations (
  cstd_ID integer PRIMARY KEY AUTOINCREMENT,
  cstd_act_dat datetime,
  cstd_act_usr varchar,
  cstd_amount decimal(15,2),
  cstd_apply_inv varchar,
  cstd_audit_no int,
  cstd_bank_no varchar,
  cstd_date datetime,
  cstd_details varchar,
  cstd_gl_acct varchar,
  cstd_matter int,
  cstd_min int,
  cstd_od_ind varchar,
  cstd_pno int,
  cstd_rec_no int,
  cstd_tr_type varchar,
  cstd_trust_fund varchar,
  cstd_ybd datetime
);

-- Bank deposit listings (BankDepositListingDataSet.Bank_Deposit_Listings): one deposit of receipts into a bank; the
-- receipts point at it (csr_bdl_id); bdl_folio_no is the folio that keeps its printed listing.
CREATE TABLE IF NOT EXISTS Bank_Deposit_Listings (
  bdl_id integer PRIMARY KEY AUTOINCREMENT,
  bdl_bank_no varchar,
  bdl_date datetime,
  bdl_folio_no int,
  bdl_act_user varchar,
  bdl_act_date datetime
);

-- Matter trust investments, InvestmentRegisterDataSet.Investments (cmic_amount, the invested amount, is the sum of the
-- investment's history), and their transactions, InvestmentRegisterDataSet.History.
CREATE TABLE IF NOT EXISTS Investments (
  cmi_id integer PRIMARY KEY AUTOINCREMENT,
  cmi_acct_nam varchar,
  cmi_acct_no varchar,
  cmi_act_date datetime,
  cmi_act_usr varchar,
  cmi_bank varchar,
  cmi_date_inv datetime,
  cmi_details varchar,
  cmi_int_rate decimal(15,4),
  cmi_mat_date datetime,
  cmi_matter int,
  cmi_min int,
  cmi_other_investor varchar,
  cmi_pay_acc_nam varchar,
  cmi_pay_acc_no varchar,
  cmi_pay_type varchar,
  cmi_person varchar,
  cmi_tax_no varchar,
  cmi_tax_no2 varchar,
  cmi_type varchar,
  cmic_amount decimal(15,2),
  UNIQUE (cmi_matter, cmi_min)
);

CREATE TABLE IF NOT EXISTS Investment_History (
  cmih_ID integer PRIMARY KEY AUTOINCREMENT,
  cmih_act_dat datetime,
  cmih_act_usr varchar,
  cmih_amount decimal(15,2),
  cmih_audit_no int,
  cmih_authorised_by varchar,
  cmih_bal decimal(15,2),
  cmih_credited varchar,
  cmih_date datetime,
  cmih_db_acct varchar,
  cmih_db_name varchar,
  cmih_details varchar,
  cmih_jrnl_no varchar,
  cmih_matter int,
  cmih_min int,
  cmih_pno int,
  cmih_print varchar,
  cmih_ref_no varchar,
  cmih_tr_type varchar,
  cmih_ybd datetime,
  cmih_flag varchar
);

-- Bills (open items) of matters, MatterInvoicesDataSet.OpenItem: moi_ref_no the bill number, moi_balance what is
-- still owed (debits less credits), moi_billing_entity the debtor.
CREATE TABLE IF NOT EXISTS OpenItem (
  moi_id integer PRIMARY KEY AUTOINCREMENT,
  moi_act_date datetime,
  moi_act_user varchar,
  moi_amounts_1 decimal(15,2),
  moi_amounts_2 decimal(15,2),
  moi_amounts_3 decimal(15,2),
  moi_balance decimal(15,2),
  moi_billing_entity varchar,
  moi_cr_date datetime,
  moi_credits_1 decimal(15,2),
  moi_credits_2 decimal(15,2),
  moi_credits_3 decimal(15,2),
  moi_date datetime,
  moi_deb_ac varchar,
  moi_gst_amount decimal(15,2),
  moi_gst_credit decimal(15,2),
  moi_int_date datetime,
  moi_matter int,
  moi_notice_amount decimal(15,2),
  moi_notice_date datetime,
  moi_notice_no int,
  moi_payment_remarks varchar,
  moi_ref_no varchar,
  moi_status varchar,
  moi_status_date datetime,
  moi_total_credits decimal(15,2),
  moi_total_debits decimal(15,2),
  moi_trf_matter int
);

-- Instalment arrangements for paying bills, MatterInvoicesDataSet.Installment (one per matter and bill).
CREATE TABLE IF NOT EXISTS Installment (
  ins_ID integer PRIMARY KEY AUTOINCREMENT,
  ins_act_date datetime,
  ins_act_user varchar,
  ins_dd_reference varchar,
  ins_first_installment decimal(15,2),
  ins_ins_bf decimal(15,2),
  ins_installment decimal(15,2),
  ins_last_pay_date datetime,
  ins_matter int,
  ins_ref_no varchar,
  ins_remarks varchar,
  ins_repayments int,
  ins_start_date datetime
);

-- The debtors ledger of matters, BillHistoryDataSet.BillHistory: bills, adjustments (debtors journals), reversals and
-- transfers, each against a bill (mb_apply_inv); mb_flag 'X' leaves a transaction off statements.
CREATE TABLE IF NOT EXISTS Bill_History (
  mb_ID integer PRIMARY KEY AUTOINCREMENT,
  mb_act_date datetime,
  mb_act_user varchar,
  mb_amount decimal(15,2),
  mb_apply_inv varchar,
  mb_audit_no int,
  mb_bank_no varchar,
  mb_bill_seq int,
  mb_billing_entity varchar,
  mb_date datetime,
  mb_deb_ac varchar,
  mb_flag varchar,
  mb_gl_acct varchar,
  mb_jrnl_no varchar,
  mb_matter int,
  mb_nar varchar,
  mb_person_no varchar,
  mb_pno int,
  mb_prec_no int,
  mb_ref_no varchar,
  mb_sys varchar,
  mb_tr_type varchar,
  mb_trf_matter int,
  mb_voucher int,
  mb_ybd datetime
);

-- General ledger, purchasing, percentage revenue: the chart (GeneralLedgerDataset.Chart), its budgets
-- (ChartControl, glc_cyb_N the budget of period N), budget notes and revisions, the report codes
-- (GLReportCodes.ReportCodes), the GL transactions (gl_history, ChartHistory's columns; glf_audit_no the audit
-- that posted them), the audits (AuditHistory), purchase orders with their lines and receipts, and the
-- percentage-revenue matters and revenue records of clients.
CREATE TABLE IF NOT EXISTS Chart (
  gl_ID integer PRIMARY KEY AUTOINCREMENT,
  gl_acct_code varchar,
  gl_acct_no varchar NOT NULL UNIQUE,
  gl_act_date varchar,
  gl_act_user varchar,
  gl_bank varchar,
  gl_co varchar,
  gl_control varchar,
  gl_descript varchar,
  gl_section varchar,
  gl_stat_code varchar,
  gl_sub_acct_no varchar,
  gl_tax_flag varchar,
  gl_work_unit varchar
);
CREATE TABLE IF NOT EXISTS ChartControl (
  glc_acct_no varchar PRIMARY KEY,
  glc_cy_budt decimal(15,2), glc_cyb_1 decimal(15,2), glc_cyb_2 decimal(15,2), glc_cyb_3 decimal(15,2),
  glc_cyb_4 decimal(15,2), glc_cyb_5 decimal(15,2), glc_cyb_6 decimal(15,2), glc_cyb_7 decimal(15,2),
  glc_cyb_8 decimal(15,2), glc_cyb_9 decimal(15,2), glc_cyb_10 decimal(15,2), glc_cyb_11 decimal(15,2),
  glc_cyb_12 decimal(15,2), glc_cyb_13 decimal(15,2),
  glc_py_budt decimal(15,2), glc_pyb_1 decimal(15,2), glc_pyb_2 decimal(15,2), glc_pyb_3 decimal(15,2),
  glc_pyb_4 decimal(15,2), glc_pyb_5 decimal(15,2), glc_pyb_6 decimal(15,2), glc_pyb_7 decimal(15,2),
  glc_pyb_8 decimal(15,2), glc_pyb_9 decimal(15,2), glc_pyb_10 decimal(15,2), glc_pyb_11 decimal(15,2),
  glc_pyb_12 decimal(15,2), glc_pyb_13 decimal(15,2),
  glc_ny_budt decimal(15,2), glc_nyb_1 decimal(15,2), glc_nyb_2 decimal(15,2), glc_nyb_3 decimal(15,2),
  glc_nyb_4 decimal(15,2), glc_nyb_5 decimal(15,2), glc_nyb_6 decimal(15,2), glc_nyb_7 decimal(15,2),
  glc_nyb_8 decimal(15,2), glc_nyb_9 decimal(15,2), glc_nyb_10 decimal(15,2), glc_nyb_11 decimal(15,2),
  glc_nyb_12 decimal(15,2), glc_nyb_13 decimal(15,2),
  glc_act_date datetime,
  glc_act_user varchar
);
CREATE TABLE IF NOT EXISTS BudgetNotes (
  pn_id integer PRIMARY KEY AUTOINCREMENT,
  pn_act_date varchar,
  pn_act_user varchar,
  pn_code varchar,
  pn_notes varchar,
  pn_pno varchar,
  pn_type varchar,
  pn_ybd varchar
);
CREATE TABLE IF NOT EXISTS BudgetRevisions (
  glbr_id integer PRIMARY KEY AUTOINCREMENT,
  glbr_acct_no varchar,
  glbr_budget decimal(15,2),
  glbr_ins_user varchar,
  glbr_pno varchar,
  glbr_remarks varchar,
  glbr_ybd datetime,
  glbr_ins_date datetime
);
CREATE TABLE IF NOT EXISTS ReportCodes (
  glr_id integer PRIMARY KEY AUTOINCREMENT,
  glr_act_date varchar,
  glr_act_user varchar,
  glr_code varchar NOT NULL UNIQUE,
  glr_descr varchar,
  glr_flip_sign varchar,
  glr_header varchar,
  glr_markup_pc varchar,
  glr_section varchar
);
CREATE TABLE IF NOT EXISTS gl_history (
  glf_ID integer PRIMARY KEY AUTOINCREMENT,
  glf_acct_no varchar NOT NULL,
  glf_act_date datetime,
  glf_act_user varchar,
  glf_amount decimal(15,2) NOT NULL DEFAULT 0,
  glf_audit_no int NOT NULL DEFAULT 0,
  glf_bank_no varchar,
  glf_br_trans_no int,
  glf_date datetime,
  glf_gst_status varchar,
  glf_jrnl_no varchar,
  glf_nar varchar,
  glf_parentId int,
  glf_pno int,
  glf_ref varchar,
  glf_source_no int,
  glf_type varchar,
  glf_ybd datetime,
  glf_year_ind varchar
);
CREATE TABLE IF NOT EXISTS AuditHistory (
  au_audit_no integer PRIMARY KEY AUTOINCREMENT,
  au_type varchar NOT NULL,
  au_status varchar NOT NULL,
  au_date datetime,
  au_user varchar
);
CREATE TABLE IF NOT EXISTS Purchase_Orders (
  po_id int PRIMARY KEY,
  po_act_date varchar,
  po_act_user varchar,
  po_approved_userid varchar,
  po_assigned_userid varchar,
  po_contact varchar,
  po_date varchar,
  po_date_required varchar,
  po_delivery_address varchar,
  po_delivery_instructions varchar,
  po_escalated varchar,
  po_escalated_date varchar,
  po_exp_type varchar,
  po_gl_acct_no varchar,
  po_invoice_amount varchar,
  po_invoice_date varchar,
  po_invoice_gst varchar,
  po_invoice_no varchar,
  po_invoiced varchar,
  po_invoicing_entity varchar,
  po_issue_type varchar,
  po_matter varchar,
  po_notes varchar,
  po_ordered_userid varchar,
  po_provider varchar,
  po_ref_no varchar,
  po_status varchar,
  po_unread varchar,
  po_work_unit varchar
);
CREATE TABLE IF NOT EXISTS Purchase_Order_Lines (
  pol_id integer PRIMARY KEY AUTOINCREMENT,
  pol_act_date varchar,
  pol_act_user varchar,
  pol_class varchar,
  pol_details varchar,
  pol_exp_type varchar,
  pol_gl_acct_no varchar,
  pol_matter varchar,
  pol_po_id int NOT NULL,
  pol_qty_ordered decimal(15,2),
  pol_total_cost decimal(15,2),
  pol_total_gst decimal(15,2),
  pol_unit_cost decimal(15,2),
  pol_unit_gst decimal(15,2)
);
CREATE TABLE IF NOT EXISTS Purchase_Order_Receipts (
  por_id integer PRIMARY KEY AUTOINCREMENT,
  por_act_date varchar,
  por_act_user varchar,
  por_date varchar,
  por_notes varchar,
  por_po_id int NOT NULL,
  por_pol_id varchar,
  por_qty_received decimal(15,2),
  por_received_as_ordered varchar
);
CREATE TABLE IF NOT EXISTS Client_Matters_PC (
  clp_id integer PRIMARY KEY AUTOINCREMENT,
  clp_act_date varchar,
  clp_act_user varchar,
  clp_client_no varchar NOT NULL,
  clp_comments varchar,
  clp_default_revenue decimal(15,2),
  clp_end_date varchar,
  clp_flat_fee decimal(15,2),
  clp_matter_no int,
  clp_pc decimal(15,4),
  clp_start_date varchar
);
CREATE TABLE IF NOT EXISTS Client_Revenue (
  cr_id integer PRIMARY KEY AUTOINCREMENT,
  cr_act_date varchar,
  cr_act_user varchar,
  cr_adj_rev decimal(15,2),
  cr_bill_amount decimal(15,2),
  cr_bill_date varchar,
  cr_bill_gst decimal(15,2),
  cr_bill_printed varchar,
  cr_client_no varchar NOT NULL,
  cr_comments varchar,
  cr_pno int,
  cr_rev_ind varchar,
  cr_revenue decimal(15,2),
  cr_ybd varchar,
  cr_year_ind varchar
);
-- Bank reconciliation: imported bank statements (GLBankRecDataSet.GL_Bank_Statement_Head and _Item), the
-- cash book's bank items (gl_bank_rec, as GLManager.GetSysAuditTable names it; glb_glf_id the GL transaction it came
-- from) and the reconciliation adjustments. Items reconciled together share a reconciliation number (glb_rec_no,
-- bsit_rec_no).
CREATE TABLE IF NOT EXISTS GL_Bank_Statement_Head (
  bshd_id integer PRIMARY KEY AUTOINCREMENT,
  bshd_act_date datetime,
  bshd_act_user varchar,
  bshd_bank_no varchar NOT NULL,
  bshd_comment varchar,
  bshd_filename varchar,
  bshd_import_date datetime,
  bshd_statement_date datetime
);
CREATE TABLE IF NOT EXISTS GL_Bank_Statement_Item (
  bsit_id integer PRIMARY KEY AUTOINCREMENT,
  bsit_act_date varchar,
  bsit_act_user varchar,
  bsit_amount decimal(15,2),
  bsit_description varchar,
  bsit_flag varchar,
  bsit_head_id int NOT NULL,
  bsit_rec_by varchar,
  bsit_rec_date varchar,
  bsit_transaction_date varchar,
  bsit_rec_no int
);
CREATE TABLE IF NOT EXISTS gl_bank_rec (
  glb_id integer PRIMARY KEY AUTOINCREMENT,
  glb_bk_code varchar NOT NULL,
  glb_date datetime,
  glb_ref varchar,
  glb_nar varchar,
  glb_amount decimal(15,2) NOT NULL DEFAULT 0,
  glb_type varchar,
  glb_rec_flag varchar NOT NULL DEFAULT 'N',
  glb_rec_ref varchar,
  glb_rec_date datetime,
  glb_rec_user varchar,
  glb_rec_no int,
  glb_glf_id int,
  glb_adjustment varchar,
  glb_act_date datetime,
  glb_act_user varchar
);
CREATE TABLE IF NOT EXISTS Bank_Rec_Adjustments (
  bra_id integer PRIMARY KEY AUTOINCREMENT,
  bra_act_date varchar,
  bra_act_user varchar,
  bra_amount decimal(15,2),
  bra_bank_no varchar NOT NULL,
  bra_date varchar,
  bra_detail varchar
);

-- Precedents, forms, brands, outside searches, client access and info, requests and faults, job scheduler
-- and others: one table per typed DataSet table that the managers' procedures read and save; x_act_date is
-- the action date a save compares (optimistic concurrency) and renews. Where the DataSet table names no
-- columns (brands, forms, client info, saved search settings), the columns are the procedures' parameters.
-- Resources.re_client_no is the entity a client web user acts for (the request workbench's requests).
CREATE TABLE IF NOT EXISTS Brands (
  br_id integer PRIMARY KEY AUTOINCREMENT,
  br_brand_code varchar NOT NULL UNIQUE,
  br_description varchar,
  br_ins_date datetime,
  br_ins_user varchar,
  br_act_date datetime,
  br_act_user varchar
);
CREATE TABLE IF NOT EXISTS Brands_Mapping (
  brm_id integer PRIMARY KEY AUTOINCREMENT,
  brm_work_unit varchar NOT NULL UNIQUE,
  brm_brand_code varchar NOT NULL,
  brm_ins_date datetime,
  brm_ins_user varchar,
  brm_act_date datetime,
  brm_act_user varchar
);
-- Forms (wp_form_no the form's number, wp_visible Y/N), their branded variants (wpb_form_no the form, their
-- brand parent; one per form and brand) and the fields each form defines.
CREATE TABLE IF NOT EXISTS Forms (
  wp_id integer PRIMARY KEY AUTOINCREMENT,
  wp_form_no varchar NOT NULL UNIQUE,
  wp_description varchar,
  wp_template varchar,
  wp_visible varchar,
  wp_ins_date datetime,
  wp_ins_user varchar,
  wp_act_date datetime,
  wp_act_user varchar
);
CREATE TABLE IF NOT EXISTS Forms_Brand (
  wpb_id integer PRIMARY KEY AUTOINCREMENT,
  wpb_form_no varchar NOT NULL,
  wpb_brand varchar NOT NULL,
  wpb_template varchar,
  wpb_ins_date datetime,
  wpb_ins_user varchar,
  wpb_act_date datetime,
  wpb_act_user varchar,
  UNIQUE (wpb_form_no, wpb_brand)
);
CREATE TABLE IF NOT EXISTS FormDefinition (
  fd_id integer PRIMARY KEY AUTOINCREMENT,
  fd_form_no varchar,
  fd_field_name varchar,
  fd_field_type varchar,
  fd_description varchar,
  fd_order int
);
-- A client's connections (remote access) and credentials, which credentials a connection uses, and who used
-- them when.
CREATE TABLE IF NOT EXISTS ClientInfo_Connections (
  con_id integer PRIMARY KEY AUTOINCREMENT,
  con_client_no varchar NOT NULL,
  con_description varchar,
  con_type varchar,
  con_address varchar,
  con_notes varchar,
  con_act_date datetime,
  con_act_user varchar
);
CREATE TABLE IF NOT EXISTS ClientInfo_Credentials (
  crd_id integer PRIMARY KEY AUTOINCREMENT,
  crd_client_no varchar NOT NULL,
  crd_description varchar,
  crd_user_name varchar,
  crd_password varchar,
  crd_notes varchar,
  crd_act_date datetime,
  crd_act_user varchar
);
CREATE TABLE IF NOT EXISTS ClientInfo_Credentials_Mapping (
  map_id integer PRIMARY KEY AUTOINCREMENT,
  map_con_id int NOT NULL,
  map_crd_id int NOT NULL,
  map_act_date datetime,
  map_act_user varchar,
  UNIQUE (map_con_id, map_crd_id)
);
CREATE TABLE IF NOT EXISTS ClientInfo_Connections_Usage (
  conu_id integer PRIMARY KEY AUTOINCREMENT,
  conu_con_id int NOT NULL,
  conu_res_no varchar,
  conu_time datetime,
  conu_machine_name varchar,
  conu_windows_name varchar,
  conu_network_address varchar
);
CREATE TABLE IF NOT EXISTS ClientInfo_Credentials_Usage (
  crdu_id integer PRIMARY KEY AUTOINCREMENT,
  crdu_crd_id int NOT NULL,
  crdu_res_no varchar,
  crdu_time datetime,
  crdu_machine_name varchar,
  crdu_windows_name varchar,
  crdu_network_address varchar
);
-- The scheduler's jobs (part 004's JobSchedule; j_class_name a type name, j_source the scheduler that runs
-- it, j_res_no the one user it runs for, empty for any) and the log of each run (jl_status a JobStatus code).
CREATE TABLE IF NOT EXISTS Jobs (
  j_id integer PRIMARY KEY AUTOINCREMENT,
  j_class_name varchar NOT NULL,
  j_days_of_week varchar,
  j_details varchar,
  j_end datetime,
  j_interval_seconds int,
  j_log_limit int NOT NULL DEFAULT 10,
  j_run_on_startup varchar,
  j_start datetime NOT NULL,
  j_time_of_day datetime,
  j_source varchar,
  j_active varchar NOT NULL DEFAULT 'Y',
  j_res_no varchar,
  j_act_date datetime,
  j_act_user varchar
);
CREATE TABLE IF NOT EXISTS Job_Logs (
  jl_id integer PRIMARY KEY AUTOINCREMENT,
  jl_job_id int NOT NULL,
  jl_start datetime,
  jl_end datetime,
  jl_status varchar,
  jl_details varchar,
  jl_res_no varchar,
  jl_act_date datetime,
  jl_act_user varchar
);
-- The precedent (document template) register, its attributes (merge fields), its clients (the parties it is
-- merged for; pra_prc_id ties an attribute to one) and its branded variants.
CREATE TABLE IF NOT EXISTS Precedent_Reg (
  pre_ID integer PRIMARY KEY AUTOINCREMENT,
  pre_type varchar NOT NULL UNIQUE,
  pre_Wp_Override varchar,
  pre_act_date datetime,
  pre_act_user varchar,
  pre_active varchar,
  pre_desc varchar,
  pre_discoverable varchar,
  pre_doc_full_name varchar,
  pre_doc_list varchar,
  pre_doc_type varchar,
  pre_field_list varchar,
  pre_group varchar,
  pre_import_author varchar,
  pre_import_subject varchar,
  pre_import_title varchar,
  pre_info_type varchar,
  pre_primary_merge varchar,
  pre_prompt_list varchar,
  pre_reg_date datetime,
  pre_reg_user varchar,
  pre_register varchar,
  pre_ret_period int,
  pre_save_name varchar,
  pre_to_var varchar,
  pre_var_tmp varchar
);
CREATE TABLE IF NOT EXISTS Precedent_Reg_Attributes (
  pra_id integer PRIMARY KEY AUTOINCREMENT,
  pra_pre_id int NOT NULL,
  pra_field_id varchar,
  pra_form_fields varchar,
  pra_import varchar,
  pra_export varchar,
  pra_prc_id int,
  pra_act_date datetime,
  pra_act_user varchar
);
CREATE TABLE IF NOT EXISTS Precedent_Reg_Client (
  prc_id integer PRIMARY KEY AUTOINCREMENT,
  prc_pre_id int NOT NULL,
  prc_description varchar,
  prc_type varchar,
  prc_party_type varchar,
  prc_number varchar,
  prc_act_date datetime,
  prc_act_user varchar
);
CREATE TABLE IF NOT EXISTS Precedent_Reg_Brand (
  prb_id integer PRIMARY KEY AUTOINCREMENT,
  prb_pre_id int NOT NULL,
  prb_brand varchar NOT NULL,
  prb_desc varchar,
  prb_doc_full_name varchar,
  prb_act_date datetime,
  prb_act_user varchar,
  UNIQUE (prb_pre_id, prb_brand)
);
-- Client web access: which matters an entity's web users see (ca_filter_type CL the entity's own matters, EN
-- those of the entity ca_filter_entity_no; ca_work_type_list the work types shown, comma separated, empty for
-- all), the matters mapped to one web resource, and the deeds held for entities (DeedsDataSet.Deeds).
CREATE TABLE IF NOT EXISTS Client_Access (
  ca_id integer PRIMARY KEY AUTOINCREMENT,
  ca_entity_no varchar NOT NULL,
  ca_filter_type varchar,
  ca_filter_entity_no varchar,
  ca_work_type_list varchar,
  ca_remarks varchar,
  ca_act_date datetime,
  ca_act_user varchar
);
CREATE TABLE IF NOT EXISTS Resource_CWA_Matters (
  cwam_id integer PRIMARY KEY AUTOINCREMENT,
  cwam_res_no varchar NOT NULL,
  cwam_matter int NOT NULL,
  cwam_act_date datetime,
  cwam_act_user varchar,
  UNIQUE (cwam_res_no, cwam_matter)
);
CREATE TABLE IF NOT EXISTS Deeds (
  dr_RSN integer PRIMARY KEY AUTOINCREMENT,
  dr_act_date datetime,
  dr_act_user varchar,
  dr_action varchar,
  dr_client varchar,
  dr_date_rec datetime,
  dr_date_rel datetime,
  dr_date_ret datetime,
  dr_details varchar,
  dr_doc_date datetime,
  dr_doc_type varchar,
  dr_exp_date datetime,
  dr_matter int,
  dr_packet_no varchar,
  dr_prev_rel varchar,
  dr_reason varchar,
  dr_reference varchar,
  dr_rel_entity_id varchar,
  dr_rel_rec_no int,
  dr_rel_status varchar,
  dr_rel_to varchar,
  dr_sname varchar,
  dr_status varchar,
  dr_storage varchar
);
-- Requests and faults (RequestFaultDataSet.RequestFaultSearchByNo without its wt_ lookups): rf_status a
-- number (parameter type R2; 80 and over complete), rf_type R1, rf_system R3 (module; its Par_parent the
-- product), rf_priority R4, rf_chargeable R5, rf_version and rf_release_as RF (releases); rf_read_flag 'U'
-- unread by the firm, rf_client_read_flag 'U' unread by the client, rf_user_read_flag 'U' unread by
-- rf_assigned_to. Text columns default to '', numbers to 0 (the callers read them without a null check).
CREATE TABLE IF NOT EXISTS Request_Fault (
  rf_request_no int PRIMARY KEY,
  rf_act_date datetime,
  rf_act_user varchar DEFAULT '',
  rf_action varchar DEFAULT '',
  rf_admin_notes varchar,
  rf_assigned_to varchar DEFAULT '',
  rf_billed_date datetime,
  rf_chargeable varchar DEFAULT '',
  rf_client varchar DEFAULT '',
  rf_client_read_flag varchar DEFAULT '',
  rf_contact varchar DEFAULT '',
  rf_cost decimal(15,2) DEFAULT 0,
  rf_date datetime,
  rf_date_ta_approved datetime,
  rf_details varchar DEFAULT '',
  rf_dev_estimate decimal(15,2) DEFAULT 0,
  rf_dev_high_risk varchar DEFAULT '',
  rf_dev_status varchar DEFAULT '',
  rf_developer_notes varchar DEFAULT '',
  rf_documented varchar DEFAULT '',
  rf_email_address varchar DEFAULT '',
  rf_est_date datetime,
  rf_est_dis decimal(15,2) DEFAULT 0,
  rf_include_in_release_notes varchar DEFAULT '',
  rf_matter int DEFAULT 0,
  rf_phone_no varchar DEFAULT '',
  rf_priority varchar DEFAULT '',
  rf_private varchar DEFAULT '',
  rf_read_flag varchar DEFAULT '',
  rf_release_as varchar DEFAULT '',
  rf_remarks varchar DEFAULT '',
  rf_req_by datetime,
  rf_status int DEFAULT 0,
  rf_status_date datetime,
  rf_system varchar DEFAULT '',
  rf_taken_by varchar DEFAULT '',
  rf_type varchar DEFAULT '',
  rf_user_read_flag varchar DEFAULT '',
  rf_version varchar DEFAULT ''
);
-- Outside searches: their methods and parameters (a package's methods share zsm_code), each search's result,
-- the folios made from results, a user's saved search settings; search provider mappings (a template
-- variable to a provider's field) and provider variables.
CREATE TABLE IF NOT EXISTS ZSearch_Methods (
  zsm_ID integer PRIMARY KEY AUTOINCREMENT,
  zsm_act_date datetime,
  zsm_act_user varchar,
  zsm_code varchar,
  zsm_dependant_inputs varchar,
  zsm_dependant_zsm_ids varchar,
  zsm_description varchar,
  zsm_ins_date datetime,
  zsm_ins_user varchar,
  zsm_name varchar,
  zsm_visible varchar
);
CREATE TABLE IF NOT EXISTS ZSearch_Parameters (
  zsp_ID integer PRIMARY KEY AUTOINCREMENT,
  zsp_name varchar,
  zsp_label varchar,
  zsp_description varchar,
  zsp_type varchar,
  zsp_length int,
  zsp_mandatory varchar,
  zsp_display_control_type varchar,
  zsp_display_order int,
  zsp_selection_list varchar,
  zsp_direction varchar,
  zsp_zsm_ID int,
  zsp_ins_date datetime,
  zsp_ins_user varchar,
  zsp_act_date datetime,
  zsp_act_user varchar
);
CREATE TABLE IF NOT EXISTS Search_Results (
  sr_id integer PRIMARY KEY AUTOINCREMENT,
  sr_act_date datetime,
  sr_act_user varchar,
  sr_client_reference varchar,
  sr_cost_id int,
  sr_folio_no int,
  sr_input_parameters varchar,
  sr_ins_date datetime,
  sr_ins_user varchar,
  sr_matter_id int,
  sr_method_name varchar,
  sr_online_url varchar,
  sr_output varchar,
  sr_provider varchar,
  sr_provider_reference varchar,
  sr_search_date datetime,
  sr_search_user varchar,
  sr_status varchar,
  sr_status_details varchar,
  sr_zsm_id int
);
CREATE TABLE IF NOT EXISTS Search_Result_Folios (
  srf_id integer PRIMARY KEY AUTOINCREMENT,
  srf_act_date datetime,
  srf_act_user varchar,
  srf_folio_no int,
  srf_guid varchar,
  srf_ins_date datetime,
  srf_ins_user varchar,
  srf_matter int,
  srf_provider varchar
);
CREATE TABLE IF NOT EXISTS Saved_Search_Settings (
  sss_id integer PRIMARY KEY AUTOINCREMENT,
  sss_user varchar NOT NULL,
  sss_name varchar,
  sss_settings varchar,
  sss_ins_date datetime,
  sss_ins_user varchar,
  sss_act_date datetime,
  sss_act_user varchar
);
CREATE TABLE IF NOT EXISTS SearchProviderMappings (
  spm_id integer PRIMARY KEY AUTOINCREMENT,
  spm_act_date datetime,
  spm_act_user varchar,
  spm_pro_variable varchar,
  spm_provider varchar,
  spm_template varchar,
  spm_variable varchar
);
CREATE TABLE IF NOT EXISTS SearchProviderVariables (
  spv_id integer PRIMARY KEY AUTOINCREMENT,
  spv_act_date datetime,
  spv_act_user varchar,
  spv_description varchar,
  spv_provider varchar,
  spv_variable varchar
);
-- The register as its searches return it (PrecedentRegSearchDataSet.Precedent_Reg): each template, and each
-- branded variant as a row of its template with the variant's id, brand, description, file and action date;
-- w_prec_dms_id names the file in the document store (the id, 'B-' and the id for a variant).
CREATE VIEW IF NOT EXISTS Precedent_Reg_Search AS
SELECT pre.*, NULL AS prb_id, NULL AS prb_brand, 0 AS w_isbranded, CAST(pre_ID AS varchar) AS w_prec_dms_id FROM Precedent_Reg pre
UNION ALL
SELECT pre_ID, pre_type, pre_Wp_Override, prb_act_date, prb_act_user, pre_active, COALESCE(prb_desc, pre_desc), pre_discoverable,
  COALESCE(prb_doc_full_name, pre_doc_full_name), pre_doc_list, pre_doc_type, pre_field_list, pre_group, pre_import_author, pre_import_subject,
  pre_import_title, pre_info_type, pre_primary_merge, pre_prompt_list, pre_reg_date, pre_reg_user, pre_register, pre_ret_period, pre_save_name,
  pre_to_var, pre_var_tmp, prb_id, prb_brand, 1, 'B-' || prb_id
FROM Precedent_Reg JOIN Precedent_Reg_Brand ON prb_pre_id = pre_ID;
-- The matters each client web resource sees: those mapped to it, and those its entity's client access grants
-- (ca_filter_type EN the matters of ca_filter_entity_no, else the entity's own; of the listed work types).
CREATE VIEW IF NOT EXISTS CWA_Resource_Matters AS
SELECT cwam_res_no AS cw_res_no, cwam_matter AS cw_matter FROM Resource_CWA_Matters
UNION
SELECT re_res_no, cma_matter FROM Resources
JOIN Client_Access ON ca_entity_no = re_client_no
JOIN Matter ON cma_client = CASE WHEN ca_filter_type = 'EN' THEN ca_filter_entity_no ELSE ca_entity_no END
  AND (COALESCE(ca_work_type_list, '') = '' OR instr(',' || replace(ca_work_type_list, ' ', '') || ',', ',' || cma_work_typ || ',') > 0);
-- Requests with their lookups as RequestFaultDataSet.RequestFaultSearchByNo names them: the client entity's
-- name, short name, type, credit status, e-mail and alert flag, and the descriptions of status, type, module,
-- version and release from their parameter types.
CREATE VIEW IF NOT EXISTS Request_Fault_Search AS
SELECT rf.*, COALESCE(cm_name, '') AS wt_client_name, COALESCE(cm_sname, '') AS wt_short_name, COALESCE(cm_type, '') AS wt_client_type,
  COALESCE(cm_credit_status, '') AS wt_credit_status, COALESCE(cm_email_address, '') AS wt_email_address, COALESCE(cm_alert_flag, '') AS wt_alert_flag,
  COALESCE(st.Par_Descript, CAST(rf_status AS varchar)) AS wt_status, COALESCE(ty.Par_Descript, rf_type) AS wt_reqtype, sy.Par_Descript AS wt_system,
  COALESCE(ve.Par_Descript, rf_version) AS wt_version, COALESCE(ra.Par_Descript, rf_release_as) AS wt_release_as, sy.Par_parent AS w_product,
  cm_client_manager AS w_client_manager
FROM Request_Fault rf
LEFT JOIN Client ON upper(cm_client_no) = upper(rf_client)
LEFT JOIN Parameters st ON st.Par_Type = 'R2' AND st.Par_Code = CAST(rf_status AS varchar)
LEFT JOIN Parameters ty ON ty.Par_Type = 'R1' AND ty.Par_Code = rf_type
LEFT JOIN Parameters sy ON sy.Par_Type = 'R3' AND sy.Par_Code = rf_system
LEFT JOIN Parameters ve ON ve.Par_Type = 'RF' AND ve.Par_Code = rf_version
LEFT JOIN Parameters ra ON ra.Par_Type = 'RF' AND ra.Par_Code = rf_release_as;

-- Matters (MatterManager): per-matter control counters, draft bills, references, services and their
-- components, the transit register, recurring charges with their allocations, benchmarks, estimated
-- disbursements, status history and the folios filed with a bill. Each holds the columns of the typed DataSet table
-- it is named after; x_act_date is the action date a save compares and renews. Bills (OpenItem), the debtors
-- ledger (Bill_History), investments and the trust ledger (Trust_History: receipts negative, payments positive)
-- are the accounting tables above, matter parties (VMatterParty1) and attendances the matter work tables.
CREATE TABLE IF NOT EXISTS MatterControl (
  cmac_matter int PRIMARY KEY,
  cmac_no_inx int NOT NULL DEFAULT 0,
  cmac_trt_tot decimal(15,2) NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS DraftBill (
  mdb_matter_no int PRIMARY KEY,
  mdb_act_date datetime,
  mdb_act_user varchar,
  mdb_bill_basis varchar,
  mdb_bill_entity varchar,
  mdb_bill_opt varchar,
  mdb_date datetime,
  mdb_date_disb datetime,
  mdb_date_on_bill datetime,
  mdb_disbursement decimal(15,2),
  mdb_fee decimal(15,2),
  mdb_fee_nar7 varchar,
  mdb_fee_nar_rtf varbinary,
  mdb_final varchar,
  mdb_gst decimal(15,2),
  mdb_instructions varchar,
  mdb_print varchar,
  mdb_print_trust varchar,
  mdb_prop_disbursement decimal(15,2),
  mdb_prop_fee decimal(15,2),
  mdb_prop_inc_gst varchar,
  mdb_raise_refund varchar,
  mdb_raise_transfer varchar,
  mdb_ref_no varchar,
  mdb_trust_cr decimal(15,2)
);
CREATE TABLE IF NOT EXISTS bill_folio (
  mbf_ref_no varchar NOT NULL,
  mbf_folio_no int NOT NULL,
  mbf_act_date datetime,
  mbf_act_user varchar,
  PRIMARY KEY (mbf_ref_no, mbf_folio_no)
);
CREATE TABLE IF NOT EXISTS MatterReferences (
  cmrf_id integer PRIMARY KEY AUTOINCREMENT,
  cmrf_act_date datetime,
  cmrf_act_usr varchar,
  cmrf_details7 varchar,
  cmrf_matter int,
  cmrf_ref varchar,
  cmrf_remarks varchar,
  cmrf_type varchar
);
CREATE TABLE IF NOT EXISTS MatterServices (
  ms_id integer PRIMARY KEY AUTOINCREMENT,
  ms_act_date datetime,
  ms_act_user varchar,
  ms_code varchar,
  ms_completed datetime,
  ms_cst_dis decimal(15,2),
  ms_cst_fee decimal(15,2),
  ms_date datetime,
  ms_details varchar,
  ms_est_completed datetime,
  ms_est_dis decimal(15,2),
  ms_est_fee decimal(15,2),
  ms_grant_bal decimal(15,2),
  ms_lawyer varchar,
  ms_matter int,
  ms_service_no int,
  UNIQUE (ms_matter, ms_service_no)
);
CREATE TABLE IF NOT EXISTS MatterComponents (
  mcc_id integer PRIMARY KEY AUTOINCREMENT,
  mcc_act_date datetime,
  mcc_act_user varchar,
  mcc_base varchar,
  mcc_est_amount decimal(15,2),
  mcc_est_units decimal(15,2),
  mcc_exp_type varchar,
  mcc_gst decimal(15,2),
  mcc_matter int,
  mcc_par_type varchar,
  mcc_rate decimal(15,2),
  mcc_remarks varchar,
  mcc_service_no int
);
CREATE TABLE IF NOT EXISTS Transit_Reg (
  cmt_id integer PRIMARY KEY AUTOINCREMENT,
  cmt_act_date datetime,
  cmt_act_usr varchar,
  cmt_action varchar,
  cmt_amount decimal(15,2),
  cmt_audit_no int,
  cmt_date_pd datetime,
  cmt_date_rec datetime,
  cmt_details varchar,
  cmt_drawer varchar,
  cmt_from varchar,
  cmt_matter int,
  cmt_media varchar,
  cmt_min_f int,
  cmt_min_r int,
  cmt_mrn int,
  cmt_paid_to varchar,
  cmt_reference varchar
);
CREATE TABLE IF NOT EXISTS Recurring_Ch (
  rc_ID integer PRIMARY KEY AUTOINCREMENT,
  rc_act_date datetime,
  rc_act_user varchar,
  rc_amount decimal(15,2),
  rc_comments varchar,
  rc_date_fi datetime,
  rc_date_lc datetime,
  rc_date_re datetime,
  rc_date_st datetime,
  rc_dd_ref varchar,
  rc_details varchar,
  rc_exp_type varchar,
  rc_final_amount decimal(15,2),
  rc_freq int,
  rc_freq_ind varchar,
  rc_initial_amount decimal(15,2),
  rc_matter int,
  rc_supplier varchar,
  rc_tr_type varchar
);
CREATE TABLE IF NOT EXISTS Recurring_Ch_Allocations (
  rca_id integer PRIMARY KEY AUTOINCREMENT,
  rca_act_date datetime,
  rca_act_user varchar,
  rca_final_amount decimal(15,2),
  rca_initial_amount decimal(15,2),
  rca_rc_id int,
  rca_recurring_amount decimal(15,2),
  rca_resource varchar
);
CREATE TABLE IF NOT EXISTS Bench_Mark_Header (
  bh_id integer PRIMARY KEY AUTOINCREMENT,
  bh_act_date datetime,
  bh_act_user varchar,
  bh_code varchar UNIQUE,
  bh_days int,
  bh_description varchar,
  bh_measure_group varchar,
  bh_size varchar,
  bh_status varchar,
  bh_work_type varchar
);
CREATE TABLE IF NOT EXISTS Bench_Mark_Detail (
  bd_id integer PRIMARY KEY AUTOINCREMENT,
  bd_act_date datetime,
  bd_act_user varchar,
  bd_code varchar,
  bd_disbursement decimal(15,2),
  bd_event varchar,
  bd_event_seq int,
  bd_no_days int,
  bd_template_type varchar,
  bd_work_value decimal(15,2)
);
CREATE TABLE IF NOT EXISTS Matter_Est_Disbursements (
  mde_id integer PRIMARY KEY AUTOINCREMENT,
  mde_act_date datetime,
  mde_act_user varchar,
  mde_amount decimal(15,2),
  mde_code varchar,
  mde_file_ind varchar,
  mde_file_no int,
  mde_remarks varchar,
  mde_units decimal(15,2)
);
CREATE TABLE IF NOT EXISTS Matter_Status_History (
  msh_id integer PRIMARY KEY AUTOINCREMENT,
  msh_act_date datetime,
  msh_act_user varchar,
  msh_end_date datetime,
  msh_file_ind varchar,
  msh_file_no int,
  msh_start_date datetime,
  msh_status varchar
);

-- The matter search view (the code's SQL names it, MatterManager.SearchByWorkAttributes): each matter with its
-- control figures (cmac_*: unbilled and billed fees and disbursements, debtors, bills, trust money held, last
-- activity) and the descriptions of its codes and people (wt_*); the matter searches read it too. Figures that no
-- table here keeps are NULL.
CREATE VIEW IF NOT EXISTS VMatter5 AS
SELECT m.*,
  NULL AS cmac_act_cost, NULL AS cmac_act_date, NULL AS cmac_advance_bal, NULL AS cmac_bar_os,
  NULL AS cmac_bill_seq,
  (SELECT ifnull(sum(h.mc_amount), 0) FROM Cost_History h WHERE h.mc_matter = m.cma_matter AND h.mc_tr_type = 'D') AS cmac_cst_dis,
  (SELECT ifnull(sum(h.mc_amount), 0) FROM Cost_History h WHERE h.mc_matter = m.cma_matter AND h.mc_tr_type NOT IN ('D', 'AD')) AS cmac_cst_fee,
  NULL AS cmac_cst_wo, NULL AS cmac_deb_ac, NULL AS cmac_deb_bf,
  (SELECT ifnull(sum(moi_balance), 0) FROM OpenItem WHERE moi_matter = m.cma_matter) AS cmac_deb_tot,
  (SELECT ifnull(sum(h.mc_amount), 0) FROM Cost_History h WHERE h.mc_matter = m.cma_matter AND h.mc_tr_type = 'D' AND h.mc_bill_flag = 'B') AS cmac_dis_billed,
  NULL AS cmac_dis_date, NULL AS cmac_fee_date,
  (SELECT ifnull(sum(h.mc_amount), 0) FROM Cost_History h WHERE h.mc_matter = m.cma_matter AND h.mc_tr_type NOT IN ('D', 'AD') AND h.mc_bill_flag = 'B') AS cmac_fees_billed,
  NULL AS cmac_grant, NULL AS cmac_grant_adv, NULL AS cmac_id_cost, NULL AS cmac_int_date,
  (SELECT ifnull(sum(moi_total_debits), 0) FROM OpenItem WHERE moi_matter = m.cma_matter) AS cmac_inv_tot,
  (SELECT max(h.mc_date) FROM Cost_History h WHERE h.mc_matter = m.cma_matter) AS cmac_last_activity,
  NULL AS cmac_last_advance, NULL AS cmac_last_service, NULL AS cmac_last_tr_receipt,
  (SELECT max(h.mc_date) FROM Cost_History h WHERE h.mc_matter = m.cma_matter) AS cmac_last_trans,
  NULL AS cmac_lst_act, NULL AS cmac_lst_date,
  m.cma_matter AS cmac_matter,
  (SELECT count(*) FROM OpenItem WHERE moi_matter = m.cma_matter) AS cmac_no_inv,
  ifnull(mc.cmac_no_inx, 0) AS cmac_no_inx,
  NULL AS cmac_nxt_act, NULL AS cmac_nxt_date, NULL AS cmac_op_trt, NULL AS cmac_part_no, NULL AS cmac_tr_ccd,
  (SELECT -ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = m.cma_matter) AS cmac_trt_tot,
  (SELECT ifnull(sum(h.mc_amount), 0) FROM Cost_History h WHERE h.mc_matter = m.cma_matter AND h.mc_tr_type = 'D' AND ifnull(h.mc_bill_flag, '') = '') AS cmac_wip_dis,
  (SELECT ifnull(sum(h.mc_amount), 0) FROM Cost_History h WHERE h.mc_matter = m.cma_matter AND h.mc_tr_type NOT IN ('D', 'AD') AND ifnull(h.mc_bill_flag, '') = '') AS cmac_wip_fees,
  NULL AS cmac_xfr_tot,
  (SELECT ifnull(sum(moi_balance), 0) FROM OpenItem WHERE moi_matter = m.cma_matter) AS cmac_os_deb,
  NULL AS cmac_os_interest, NULL AS cmac_dd_int_date, NULL AS wt_actual_fees, NULL AS wt_bill_matter,
  NULL AS wt_cleared_funds,
  c.cm_name AS wt_client_name,
  (SELECT cm_name FROM Client WHERE cm_client_no = m.cma_contact_id) AS wt_contact_name,
  c.cm_credit_status AS wt_credit_status,
  m.cma_deb_flag AS wt_deb_flag,
  (SELECT cm_name FROM Client WHERE cm_client_no = coalesce(nullif(m.cma_bill_entity, ''), m.cma_client)) AS wt_debtor_name,
  (SELECT count(*) FROM DraftBill WHERE mdb_matter_no = m.cma_matter) AS wt_draft_bill_count,
  NULL AS wt_event_desc,
  c.cm_file_no AS wt_file_no,
  m.cma_master AS wt_master,
  NULL AS wt_mtm_template, NULL AS wt_notes,
  (SELECT Par_Descript FROM Parameters WHERE Par_Type = 'WU' AND Par_Code = m.cma_office) AS wt_of_desc,
  (SELECT re_descript FROM Resources WHERE re_res_no = m.cma_partner) AS wt_partner_desc,
  NULL AS wt_pc_complete,
  (SELECT re_descript FROM Resources WHERE re_res_no = m.cma_ppl) AS wt_ppl_desc,
  NULL AS wt_template,
  CASE WHEN (SELECT -ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = m.cma_matter) > 0 THEN 'Y' ELSE 'N' END AS wt_trust_flag,
  NULL AS wt_trust_trans, NULL AS wt_variance,
  (SELECT Par_Descript FROM Parameters WHERE Par_Type = 'WT' AND Par_Code = m.cma_work_typ) AS wt_wt_desc,
  NULL AS wt_sub_status, NULL AS wt_fees_profitability,
  (SELECT ifnull(sum(mde_amount), 0) FROM Matter_Est_Disbursements WHERE mde_file_ind = 'M' AND mde_file_no = m.cma_matter) AS wt_est_disb,
  NULL AS wt_disb_variance, NULL AS cmac_act_costd, NULL AS wt_disb_profitability
FROM Matter m
LEFT JOIN MatterControl mc ON mc.cmac_matter = m.cma_matter
LEFT JOIN Client c ON c.cm_client_no = m.cma_client;

-- Payroll: employees (EmployeeDataSet.Employee, em_emp_no the key) with their bank accounts, history,
-- standard deductions, leave register (Leave_Reg) and superannuation register (Super_Reg); timesheets: a pay's
-- header in Earn_Hist (ehp_bank and ehp_pay_no name it), its pay items and allowances in Earn_Tran_Det (etd_pay_code
-- 'H' pay, 'A' allowance), deductions in Earn_Tran_Ded and termination payments in Earn_Termination; Tax_Scale
-- holds the withholding formula of each tax scale; the 2020 layout's extra tables of STP reports. x_act_date is the
-- action date a save compares and renews.
CREATE TABLE IF NOT EXISTS Employee (
  em_id integer PRIMARY KEY AUTOINCREMENT,
  em_emp_no varchar NOT NULL UNIQUE,
  em_act_date datetime,
  em_act_usr varchar,
  em_add1 varchar,
  em_add2 varchar,
  em_add3 varchar,
  em_award varchar,
  em_benefits varchar,
  em_birth_da datetime,
  em_br_dept varchar,
  em_cessation_type varchar,
  em_ch_name varchar,
  em_cl varchar,
  em_country varchar,
  em_country_code varchar,
  em_dep_all decimal(15,2),
  em_ee_sup decimal(15,2),
  em_email_address varchar,
  em_er_sup decimal(15,2),
  em_file_no int,
  em_fund_no varchar,
  em_gc varchar,
  em_gl_acct varchar,
  em_gl_acct2 varchar,
  em_gl_acct3 varchar,
  em_gl_acct4 varchar,
  em_gl_acct5 varchar,
  em_gl_pc decimal(15,2),
  em_gl_pc2 decimal(15,2),
  em_gl_pc3 decimal(15,2),
  em_gl_pc4 decimal(15,2),
  em_gl_pc5 decimal(15,2),
  em_hire_da datetime,
  em_image_folio varchar,
  em_job_class varchar,
  em_kin_add1 varchar,
  em_kin_add2 varchar,
  em_kin_bus varchar,
  em_kin_mobile varchar,
  em_kin_postcode varchar,
  em_kin_prv varchar,
  em_med_cd varchar,
  em_method varchar,
  em_mobile_no varchar,
  em_ms varchar,
  em_next_kin varchar,
  em_period varchar,
  em_phone varchar,
  em_position varchar,
  em_post_code varchar,
  em_rate decimal(15,4),
  em_rdo_amt decimal(15,2),
  em_rdo_hrs decimal(15,2),
  em_re_employ varchar,
  em_sacrifice decimal(15,2),
  em_sal_eff_date datetime,
  em_salary decimal(15,2),
  em_sec_level varchar,
  em_sex varchar,
  em_state varchar,
  em_super_agree varchar,
  em_super_gl_acct varchar,
  em_super_no varchar,
  em_surname varchar,
  em_tax_no varchar,
  em_tax_scale varchar,
  em_term_da datetime,
  em_term_reas varchar,
  em_units decimal(15,2),
  em_user_id varchar,
  em_zone_all decimal(15,2)
);
CREATE TABLE IF NOT EXISTS EmployeeBankAccounts (
  emb_id integer PRIMARY KEY AUTOINCREMENT,
  emb_emp_no varchar NOT NULL,
  emb_act_date datetime,
  emb_act_user varchar,
  emb_db_acct varchar,
  emb_db_amount varchar,
  emb_db_bank varchar,
  emb_db_branch varchar,
  emb_db_name varchar,
  emb_seq varchar
);
CREATE TABLE IF NOT EXISTS EmployeeHistory (
  eh_ID integer PRIMARY KEY AUTOINCREMENT,
  eh_act_date datetime,
  eh_act_usr varchar,
  eh_code varchar,
  eh_date datetime,
  eh_emp_no varchar NOT NULL,
  eh_nar varchar,
  eh_provider varchar,
  eh_type varchar,
  eh_units decimal(15,2)
);
CREATE TABLE IF NOT EXISTS Standard_Allow_Deduct (
  est_id integer PRIMARY KEY AUTOINCREMENT,
  est_act_date datetime,
  est_act_user varchar,
  est_amt decimal(15,2),
  est_emp_no varchar NOT NULL,
  est_ref_no varchar,
  est_remarks varchar,
  est_type varchar
);
-- Leave register: elr_tr_type 'A' accrual, 'T' taken (its hours count against the balance), others adjustments;
-- elr_bal_lv the employee's balance of that leave type (elr_type) after the entry.
CREATE TABLE IF NOT EXISTS Leave_Reg (
  elr_ID integer PRIMARY KEY AUTOINCREMENT,
  elr_act_date datetime,
  elr_act_usr varchar,
  elr_amount decimal(15,2),
  elr_audit_no int,
  elr_bal_lv decimal(15,2),
  elr_bank varchar,
  elr_date datetime,
  elr_emp_no varchar NOT NULL,
  elr_hours decimal(15,2),
  elr_nar varchar,
  elr_pay_no int,
  elr_tr_type varchar,
  elr_type varchar
);
CREATE TABLE IF NOT EXISTS Super_Reg (
  es_ID integer PRIMARY KEY AUTOINCREMENT,
  es_act_date datetime,
  es_act_usr varchar,
  es_amount decimal(15,2),
  es_audit_no int,
  es_date datetime,
  es_emp_no varchar NOT NULL,
  es_nar varchar,
  es_ord_pay decimal(15,2),
  es_ord_units decimal(15,2),
  es_ref_no varchar,
  es_type varchar,
  es_ybd datetime
);
-- A pay (timesheet): ehp_proc 'Y' once its pay is calculated for good; ehp_weeks the weeks it pays; ehp_ybd the payroll
-- year it falls in (Parameters PP/YB).
CREATE TABLE IF NOT EXISTS Earn_Hist (
  ehp_id integer PRIMARY KEY AUTOINCREMENT,
  ehp_act_date datetime,
  ehp_act_usr varchar,
  ehp_audit_no int,
  ehp_bank varchar NOT NULL,
  ehp_chq_no int,
  ehp_chq_no1 varchar,
  ehp_chq_no2 varchar,
  ehp_chq_no3 varchar,
  ehp_chq_no4 varchar,
  ehp_date datetime,
  ehp_date_from datetime,
  ehp_date_to datetime,
  ehp_ded decimal(15,2),
  ehp_emp_no varchar NOT NULL,
  ehp_etp varchar,
  ehp_gross decimal(15,2),
  ehp_method varchar,
  ehp_nett decimal(15,2),
  ehp_ord_pay decimal(15,2),
  ehp_ot_pay decimal(15,2),
  ehp_oth_pay decimal(15,2),
  ehp_pay_no int NOT NULL,
  ehp_proc varchar,
  ehp_tax decimal(15,2),
  ehp_tax_flag varchar,
  ehp_weeks decimal(15,2),
  ehp_ybd datetime,
  UNIQUE (ehp_bank, ehp_pay_no)
);
CREATE TABLE IF NOT EXISTS Earn_Tran_Det (
  etd_id integer PRIMARY KEY AUTOINCREMENT,
  etd_act_date datetime,
  etd_act_usr varchar,
  etd_bank varchar NOT NULL,
  etd_gl_acct varchar,
  etd_gross decimal(15,2),
  etd_lv_from datetime,
  etd_lv_to datetime,
  etd_pay_code varchar,
  etd_pay_no int NOT NULL,
  etd_rate decimal(15,4),
  etd_remarks varchar,
  etd_tax_flag varchar,
  etd_units decimal(15,2)
);
CREATE TABLE IF NOT EXISTS Earn_Tran_Ded (
  etdd_ID integer PRIMARY KEY AUTOINCREMENT,
  etdd_act_date datetime,
  etdd_act_user varchar,
  etdd_amt decimal(15,2),
  etdd_bank_no varchar NOT NULL,
  etdd_code varchar,
  etdd_pay_no int NOT NULL,
  etdd_ref_no varchar,
  etdd_remarks varchar,
  etdd_tax_flag varchar
);
CREATE TABLE IF NOT EXISTS Earn_Termination (
  etp_id integer PRIMARY KEY AUTOINCREMENT,
  etp_act_date datetime,
  etp_act_user varchar,
  etp_bank varchar NOT NULL,
  etp_death_benefit varchar,
  etp_death_benefit_type varchar,
  etp_part_earlier_year varchar,
  etp_pay_no int NOT NULL,
  etp_transitional varchar
);
-- Withholding of tax scale ts_scale (Employee.em_tax_scale) for weekly earnings below ts_limit: ts_a x weekly earnings
-- less ts_b, in whole dollars.
CREATE TABLE IF NOT EXISTS Tax_Scale (
  ts_scale varchar NOT NULL,
  ts_limit decimal(15,2) NOT NULL,
  ts_a decimal(15,4) NOT NULL,
  ts_b decimal(15,4) NOT NULL,
  PRIMARY KEY (ts_scale, ts_limit)
);
CREATE TABLE IF NOT EXISTS pp_stp_paidleave (
  stp_id int NOT NULL,
  EmpNo varchar,
  PaymentA decimal(18,2),
  TypeC varchar
);
CREATE TABLE IF NOT EXISTS pp_stp_salarysacrifice (
  stp_id int NOT NULL,
  EmpNo varchar,
  PaymentA decimal(18,2),
  TypeC varchar
);
CREATE TABLE IF NOT EXISTS pp_stp_lumpsums (
  stp_id int NOT NULL,
  EmpNo varchar,
  FinancialY int,
  PaymentsA decimal(18,2),
  TypeC varchar
);
CREATE TABLE IF NOT EXISTS pp_stp_fringebenefits (
  stp_id int NOT NULL,
  A decimal(18,2),
  EmpNo varchar,
  FringeBenefitsReportableExemptionC varchar
);
CREATE TABLE IF NOT EXISTS pp_stp_superannuation (
  stp_id int NOT NULL,
  EmpNo varchar,
  EmployerContributionsYearToDateA decimal(18,2),
  EntitlementTypeC varchar
);

-- Indexing: the folio changes the search index has to follow. SQL Server gives each folio row a
-- rowversion; here the triggers on Matter_Folios give each inserted, changed or deleted folio the next number in
-- Matter_Folios_RowVer (mfr_deleted 1 for a deleted one; mfr_skip 1 once srvmfrt_rowver_skip has marked a deleted
-- one, after the index was deleted). Matter_Folios_RowVer_Tracking holds the row version to index from next, as the
-- indexer's own SQL reads it ('0x' and 16 hex digits).
CREATE TABLE IF NOT EXISTS Matter_Folios_RowVer_Tracking (
  mfrt_row_ver varchar
);
CREATE TABLE IF NOT EXISTS Matter_Folios_RowVer (
  mfr_folio_no int PRIMARY KEY,
  mfr_row_ver bigint NOT NULL,
  mfr_deleted bit NOT NULL DEFAULT 0,
  mfr_skip bit NOT NULL DEFAULT 0
);
CREATE TRIGGER IF NOT EXISTS Matter_Folios_RowVer_Insert AFTER INSERT ON Matter_Folios BEGIN
  INSERT OR REPLACE INTO Matter_Folios_RowVer (mfr_folio_no, mfr_row_ver)
  VALUES (NEW.Folio_No, (SELECT ifnull(max(mfr_row_ver), 0) + 1 FROM Matter_Folios_RowVer));
END;
CREATE TRIGGER IF NOT EXISTS Matter_Folios_RowVer_Update AFTER UPDATE ON Matter_Folios BEGIN
  INSERT OR REPLACE INTO Matter_Folios_RowVer (mfr_folio_no, mfr_row_ver)
  VALUES (NEW.Folio_No, (SELECT ifnull(max(mfr_row_ver), 0) + 1 FROM Matter_Folios_RowVer));
END;
CREATE TRIGGER IF NOT EXISTS Matter_Folios_RowVer_Delete AFTER DELETE ON Matter_Folios BEGIN
  INSERT OR REPLACE INTO Matter_Folios_RowVer (mfr_folio_no, mfr_row_ver, mfr_deleted)
  VALUES (OLD.Folio_No, (SELECT ifnull(max(mfr_row_ver), 0) + 1 FROM Matter_Folios_RowVer), 1);
END;

-- The Outlook add-in's client: each filing of a mail as a folio, by the mail's hash, for the sync of the
-- mail in Outlook (FoliosManager.UpdateFolioForOutlookSync; action 'I' a filing, any other its removal).
CREATE TABLE IF NOT EXISTS Folios_Outlook_Sync (
  fos_id integer PRIMARY KEY AUTOINCREMENT,
  fos_action varchar,
  fos_checksum varchar,
  fos_folio_no int,
  fos_email_sent_date datetime,
  fos_ins_user varchar,
  fos_ins_date datetime
);

-- Folios, matters, general ledger and bring-ups (round 2, g4): each user's own order of the bring-ups
-- (BringUpsManager.UpdateSequence, usp_cm_tdo_order): place tdo_seq of bring-up tdo_item_no in user tdo_user's list.
CREATE TABLE IF NOT EXISTS To_Do_Order (
  tdo_user varchar NOT NULL,
  tdo_item_no int NOT NULL,
  tdo_seq int,
  tdo_act_date datetime,
  PRIMARY KEY (tdo_user, tdo_item_no)
);

-- Entity and general procedures (g2): the former addresses of entities, one row for each
-- save that changed an entity's mailing or street address (gsp_en_cm_Update; usp_cm_cmna_GetAddressChanges).
CREATE TABLE IF NOT EXISTS AddressChanges (
  cmna_id integer PRIMARY KEY AUTOINCREMENT,
  cmna_client_no varchar NOT NULL,
  cmna_date datetime,
  cmna_user varchar,
  cmna_mstreet_name1 varchar,
  cmna_mstreet_name2 varchar,
  cmna_msuburb varchar,
  cmna_mstate varchar,
  cmna_mpost_code varchar,
  cmna_mcountry varchar,
  cmna_rstreet_name1 varchar,
  cmna_rstreet_name2 varchar,
  cmna_rsuburb varchar,
  cmna_rstate varchar,
  cmna_rpost_code varchar,
  cmna_rcountry varchar
);

-- Employees' periodic payments, earnings summary and STP phase 2 review (round 2, g3): Per_Pay holds the periodic
-- payments to a person (PerPayDataSet.Per_Pay); EarningsSummary an employee's reportable fringe benefits of the
-- current ('C') and prior ('P') payroll year (usp_pp_fbt); STPPhase2ReviewedParams the payment and deduction codes
-- (Parameters) marked as reviewed for single touch payroll phase 2, by whom and when.
CREATE TABLE IF NOT EXISTS Per_Pay (
  cpp_ID integer PRIMARY KEY AUTOINCREMENT,
  cpp_act_date datetime,
  cpp_act_user varchar,
  cpp_amount decimal(15,2),
  cpp_bank_no varchar,
  cpp_date_fi datetime,
  cpp_date_lc datetime,
  cpp_date_re datetime,
  cpp_date_st datetime,
  cpp_details varchar,
  cpp_freq int,
  cpp_freq_ind varchar,
  cpp_gl_account varchar,
  cpp_gst_flag varchar,
  cpp_gst_override decimal(15,2),
  cpp_pay_type varchar,
  cpp_person varchar,
  cpp_remarks_1 varchar
);
CREATE TABLE IF NOT EXISTS EarningsSummary (
  ees_emp_no varchar NOT NULL,
  ees_year varchar NOT NULL,
  ees_fbt money,
  PRIMARY KEY (ees_emp_no, ees_year)
);
CREATE TABLE IF NOT EXISTS STPPhase2ReviewedParams (
  par_type varchar NOT NULL,
  par_code varchar NOT NULL,
  reviewed_by varchar,
  reviewed_date datetime,
  PRIMARY KEY (par_type, par_code)
);
