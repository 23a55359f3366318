-- Stand-in for the database procedure: transfers an account's current-year balance to another account of the chart as
-- a general journal (a 'GJ' number of sys_NextNumbers) of two lines in the current period (parameter 00/YBD); error 50000
-- when either account is not in the chart.
-- @w_acct_nof varchar
-- @w_acct_not varchar
-- @w_login_user varchar
SELECT 'The GL account ' || ifnull(@w_acct_nof, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Chart WHERE gl_acct_no = @w_acct_nof);
SELECT 'The GL account ' || ifnull(@w_acct_not, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Chart WHERE gl_acct_no = @w_acct_not);
SELECT ifnull(sum(glf_amount), 0) AS "@balance" FROM gl_history WHERE glf_acct_no = @w_acct_nof AND glf_year_ind = 'C';
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('GJ', 0);
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'GJ';
SELECT CAST(nn_last AS varchar) AS "@jrnl_no" FROM sys_NextNumbers WHERE nn_application = 'GJ';
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
INSERT INTO gl_history (glf_acct_no, glf_act_date, glf_act_user, glf_amount, glf_audit_no, glf_bank_no, glf_br_trans_no, glf_date,
  glf_jrnl_no, glf_nar, glf_pno, glf_ref, glf_source_no, glf_type, glf_ybd, glf_year_ind, glf_gst_status, glf_parentId)
SELECT a.acct, @now, @w_login_user, a.amount, 0, '', a.seq, date('now', 'localtime'), @jrnl_no,
  'Balance transfer from ' || @w_acct_nof || ' to ' || @w_acct_not, p.Par_Num2, '', 0, 'GJ', p.Par_Date, 'C', '', 0
FROM (SELECT @w_acct_nof AS acct, -@balance AS amount, 0 AS seq UNION ALL SELECT @w_acct_not, @balance, 1) a,
  (SELECT Par_Num2, Par_Date FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'YBD') p
WHERE @balance <> 0;
