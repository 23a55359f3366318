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
  re_sync_emails varchar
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
  cma_work_typ varchar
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
  mfo_ver_no int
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
  fs_storage varchar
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
  TotalGrossPaymentsWithholdingA decimal(18,2)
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
  WorkplaceGivingA decimal(18,2)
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

-- Resources, security, system and general (issue 33): resource skills, budget days, targets, unavailability,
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
