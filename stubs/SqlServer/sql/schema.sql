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
-- two-factor secret (TwoFactorManager).
CREATE TABLE IF NOT EXISTS Resources (
  re_id integer PRIMARY KEY AUTOINCREMENT,
  re_res_no varchar NOT NULL UNIQUE,
  re_descript varchar,
  re_sdescript varchar,
  re_type varchar,
  re_office varchar,
  re_email_address varchar,
  re_password varchar,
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
