-- Stand-in for the database procedure: imports one account's budget for the year p_year_ind names ('C' current, 'P'
-- prior, 'N' next) from the p_glc_cy* values; error 50000 for an account not in the chart.
-- @p_glc_acct_no varchar
-- @p_glc_act_user varchar
-- @p_year_ind varchar
-- @p_glc_cy_budt decimal = NULL
-- @p_glc_cyb_1 decimal = NULL
-- @p_glc_cyb_2 decimal = NULL
-- @p_glc_cyb_3 decimal = NULL
-- @p_glc_cyb_4 decimal = NULL
-- @p_glc_cyb_5 decimal = NULL
-- @p_glc_cyb_6 decimal = NULL
-- @p_glc_cyb_7 decimal = NULL
-- @p_glc_cyb_8 decimal = NULL
-- @p_glc_cyb_9 decimal = NULL
-- @p_glc_cyb_10 decimal = NULL
-- @p_glc_cyb_11 decimal = NULL
-- @p_glc_cyb_12 decimal = NULL
-- @p_glc_cyb_13 decimal = NULL
SELECT 'The GL account ' || ifnull(@p_glc_acct_no, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Chart WHERE gl_acct_no = @p_glc_acct_no);
INSERT OR IGNORE INTO ChartControl (glc_acct_no) VALUES (@p_glc_acct_no);
UPDATE ChartControl SET glc_cy_budt = @p_glc_cy_budt, glc_cyb_1 = @p_glc_cyb_1, glc_cyb_2 = @p_glc_cyb_2, glc_cyb_3 = @p_glc_cyb_3,
  glc_cyb_4 = @p_glc_cyb_4, glc_cyb_5 = @p_glc_cyb_5, glc_cyb_6 = @p_glc_cyb_6, glc_cyb_7 = @p_glc_cyb_7, glc_cyb_8 = @p_glc_cyb_8,
  glc_cyb_9 = @p_glc_cyb_9, glc_cyb_10 = @p_glc_cyb_10, glc_cyb_11 = @p_glc_cyb_11, glc_cyb_12 = @p_glc_cyb_12, glc_cyb_13 = @p_glc_cyb_13
WHERE glc_acct_no = @p_glc_acct_no AND @p_year_ind = 'C';
UPDATE ChartControl SET glc_py_budt = @p_glc_cy_budt, glc_pyb_1 = @p_glc_cyb_1, glc_pyb_2 = @p_glc_cyb_2, glc_pyb_3 = @p_glc_cyb_3,
  glc_pyb_4 = @p_glc_cyb_4, glc_pyb_5 = @p_glc_cyb_5, glc_pyb_6 = @p_glc_cyb_6, glc_pyb_7 = @p_glc_cyb_7, glc_pyb_8 = @p_glc_cyb_8,
  glc_pyb_9 = @p_glc_cyb_9, glc_pyb_10 = @p_glc_cyb_10, glc_pyb_11 = @p_glc_cyb_11, glc_pyb_12 = @p_glc_cyb_12, glc_pyb_13 = @p_glc_cyb_13
WHERE glc_acct_no = @p_glc_acct_no AND @p_year_ind = 'P';
UPDATE ChartControl SET glc_ny_budt = @p_glc_cy_budt, glc_nyb_1 = @p_glc_cyb_1, glc_nyb_2 = @p_glc_cyb_2, glc_nyb_3 = @p_glc_cyb_3,
  glc_nyb_4 = @p_glc_cyb_4, glc_nyb_5 = @p_glc_cyb_5, glc_nyb_6 = @p_glc_cyb_6, glc_nyb_7 = @p_glc_cyb_7, glc_nyb_8 = @p_glc_cyb_8,
  glc_nyb_9 = @p_glc_cyb_9, glc_nyb_10 = @p_glc_cyb_10, glc_nyb_11 = @p_glc_cyb_11, glc_nyb_12 = @p_glc_cyb_12, glc_nyb_13 = @p_glc_cyb_13
WHERE glc_acct_no = @p_glc_acct_no AND @p_year_ind = 'N';
UPDATE ChartControl SET glc_act_date = datetime('now', 'localtime'), glc_act_user = @p_glc_act_user WHERE glc_acct_no = @p_glc_acct_no;
