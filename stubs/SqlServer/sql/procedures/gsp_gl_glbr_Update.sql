-- Stand-in for the database procedure: records a revision of an account's budget for one period ('ADD'); for the
-- current year (parameter 00/YBD) the period's budget in ChartControl becomes the revised one. Error 50000 for an account
-- not in the chart.
-- @p_action varchar
-- @p_glbr_id int
-- @p_glbr_acct_no varchar
-- @p_glbr_ybd datetime
-- @p_glbr_pno varchar
-- @p_glbr_budget decimal
-- @p_glbr_remarks varchar
-- @p_glbr_ins_user varchar
SELECT 'The GL account ' || ifnull(@p_glbr_acct_no, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Chart WHERE gl_acct_no = @p_glbr_acct_no);
INSERT INTO BudgetRevisions (glbr_acct_no, glbr_ybd, glbr_pno, glbr_budget, glbr_remarks, glbr_ins_user, glbr_ins_date)
VALUES (@p_glbr_acct_no, @p_glbr_ybd, @p_glbr_pno, @p_glbr_budget, @p_glbr_remarks, @p_glbr_ins_user, datetime('now', 'localtime'));
INSERT OR IGNORE INTO ChartControl (glc_acct_no) VALUES (@p_glbr_acct_no);
UPDATE ChartControl SET
  glc_cyb_1 = CASE CAST(@p_glbr_pno AS int) WHEN 1 THEN @p_glbr_budget ELSE glc_cyb_1 END,
  glc_cyb_2 = CASE CAST(@p_glbr_pno AS int) WHEN 2 THEN @p_glbr_budget ELSE glc_cyb_2 END,
  glc_cyb_3 = CASE CAST(@p_glbr_pno AS int) WHEN 3 THEN @p_glbr_budget ELSE glc_cyb_3 END,
  glc_cyb_4 = CASE CAST(@p_glbr_pno AS int) WHEN 4 THEN @p_glbr_budget ELSE glc_cyb_4 END,
  glc_cyb_5 = CASE CAST(@p_glbr_pno AS int) WHEN 5 THEN @p_glbr_budget ELSE glc_cyb_5 END,
  glc_cyb_6 = CASE CAST(@p_glbr_pno AS int) WHEN 6 THEN @p_glbr_budget ELSE glc_cyb_6 END,
  glc_cyb_7 = CASE CAST(@p_glbr_pno AS int) WHEN 7 THEN @p_glbr_budget ELSE glc_cyb_7 END,
  glc_cyb_8 = CASE CAST(@p_glbr_pno AS int) WHEN 8 THEN @p_glbr_budget ELSE glc_cyb_8 END,
  glc_cyb_9 = CASE CAST(@p_glbr_pno AS int) WHEN 9 THEN @p_glbr_budget ELSE glc_cyb_9 END,
  glc_cyb_10 = CASE CAST(@p_glbr_pno AS int) WHEN 10 THEN @p_glbr_budget ELSE glc_cyb_10 END,
  glc_cyb_11 = CASE CAST(@p_glbr_pno AS int) WHEN 11 THEN @p_glbr_budget ELSE glc_cyb_11 END,
  glc_cyb_12 = CASE CAST(@p_glbr_pno AS int) WHEN 12 THEN @p_glbr_budget ELSE glc_cyb_12 END,
  glc_cyb_13 = CASE CAST(@p_glbr_pno AS int) WHEN 13 THEN @p_glbr_budget ELSE glc_cyb_13 END
WHERE glc_acct_no = @p_glbr_acct_no
  AND date(@p_glbr_ybd) = (SELECT date(Par_Date) FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'YBD');
UPDATE ChartControl SET glc_cy_budt = ifnull(glc_cyb_1, 0) + ifnull(glc_cyb_2, 0) + ifnull(glc_cyb_3, 0) + ifnull(glc_cyb_4, 0)
  + ifnull(glc_cyb_5, 0) + ifnull(glc_cyb_6, 0) + ifnull(glc_cyb_7, 0) + ifnull(glc_cyb_8, 0) + ifnull(glc_cyb_9, 0)
  + ifnull(glc_cyb_10, 0) + ifnull(glc_cyb_11, 0) + ifnull(glc_cyb_12, 0) + ifnull(glc_cyb_13, 0)
WHERE glc_acct_no = @p_glbr_acct_no
  AND date(@p_glbr_ybd) = (SELECT date(Par_Date) FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'YBD');
