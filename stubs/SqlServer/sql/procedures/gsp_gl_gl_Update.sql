-- Stand-in for the database procedure: saves one account of the chart (and its budget row). 'Add' inserts it, 'Modify'
-- updates it by gl_ID if its action date is still the one read, 'AddModify' (bulk import) inserts or updates it by number.
-- @p_action varchar
-- @p_gl_acct_code varchar
-- @p_gl_acct_no varchar
-- @p_gl_act_date varchar
-- @p_gl_act_user varchar
-- @p_gl_bank varchar
-- @p_gl_co varchar
-- @p_gl_control varchar
-- @p_gl_descript varchar
-- @p_gl_id int
-- @p_gl_section varchar
-- @p_gl_stat_code varchar
-- @p_gl_tax_flag varchar
-- @p_gl_work_unit varchar
-- @p_gl_sub_acct_no varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The account was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Chart WHERE gl_ID = @p_gl_id AND gl_act_date = @p_gl_act_date);
SELECT 'The account ' || @p_gl_acct_no || ' already exists.' AS "@error"
WHERE @p_action = 'Add' AND EXISTS (SELECT 1 FROM Chart WHERE gl_acct_no = @p_gl_acct_no);
UPDATE Chart SET gl_acct_code = @p_gl_acct_code, gl_acct_no = @p_gl_acct_no, gl_bank = @p_gl_bank, gl_co = @p_gl_co,
  gl_control = @p_gl_control, gl_descript = @p_gl_descript, gl_section = @p_gl_section, gl_stat_code = @p_gl_stat_code,
  gl_tax_flag = @p_gl_tax_flag, gl_work_unit = @p_gl_work_unit, gl_sub_acct_no = @p_gl_sub_acct_no,
  gl_act_date = @now, gl_act_user = @p_gl_act_user
WHERE (@p_action = 'Modify' AND gl_ID = @p_gl_id) OR (@p_action = 'AddModify' AND gl_acct_no = @p_gl_acct_no);
INSERT INTO Chart (gl_acct_code, gl_acct_no, gl_bank, gl_co, gl_control, gl_descript, gl_section, gl_stat_code, gl_tax_flag,
  gl_work_unit, gl_sub_acct_no, gl_act_date, gl_act_user)
SELECT @p_gl_acct_code, @p_gl_acct_no, @p_gl_bank, @p_gl_co, @p_gl_control, @p_gl_descript, @p_gl_section, @p_gl_stat_code,
  @p_gl_tax_flag, @p_gl_work_unit, @p_gl_sub_acct_no, @now, @p_gl_act_user
WHERE @p_action = 'Add' OR (@p_action = 'AddModify' AND NOT EXISTS (SELECT 1 FROM Chart WHERE gl_acct_no = @p_gl_acct_no));
INSERT OR IGNORE INTO ChartControl (glc_acct_no, glc_act_date, glc_act_user) VALUES (@p_gl_acct_no, @now, @p_gl_act_user);
