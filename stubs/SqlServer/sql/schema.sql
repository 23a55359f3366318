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

-- Matters (issue 29, MatterManager): per-matter control counters, draft bills, references, attendances, services
-- and their components, the transit register, recurring charges with their allocations, benchmarks, estimated
-- disbursements, status history and the folios filed with a bill. Each holds the columns of the typed DataSet table
-- it is named after; x_act_date is the action date a save compares and renews. Bills (OpenItem), the debtors ledger
-- (Bill_History), investments (Investments, cmic_amount the sum of its Investment_History) and the trust ledger
-- (Trust_History: receipts negative, payments positive; Trust_Control the uncleared funds) are defined as issue 27
-- (accounting) defines them, the parties of matters (VMatterParty1) as issue 30 (matter work) does.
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
CREATE TABLE IF NOT EXISTS Trust_Control (
  mtc_matter int NOT NULL,
  mtc_fund_no varchar NOT NULL,
  mtc_amount decimal(15,2) NOT NULL DEFAULT 0,
  mtc_cl_date datetime,
  PRIMARY KEY (mtc_matter, mtc_fund_no)
);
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
