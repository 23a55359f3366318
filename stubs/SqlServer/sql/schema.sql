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
  re_search_logins varchar,
  re_2fa_secret varchar,
  re_act_date datetime,
  re_act_usr varchar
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
  lh_date datetime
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

-- Entities and records (issue 32): entity attributes, relationships and photos, deeds and their parties,
-- subject files and their parts, the tech library, file requests, missing files, file referrals and file
-- movements, each with every column of its typed DataSet table. An item of records management is named by a
-- file indicator and number: C entity (cm_file_no), D deed (dr_RSN), S subject file (f_File_No), T tech
-- library item (Item_No), M matter, F folio.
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
-- Matter and deed parties, PartyDataSet.VMatterParty1 (cmp_party_ind M matter, D deed: cmp_matter is then the dr_RSN).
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
