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
