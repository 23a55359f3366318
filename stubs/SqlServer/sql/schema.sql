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
