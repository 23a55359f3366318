-- Stand-in for the database procedure: account balances of the chart from w_acct_nof to w_acct_not (empty: open) of company
-- w_co (empty: all) and section w_section ('P' income and expenditure): the period's movement (w_data 'P') and the year to
-- date for period w_per_no of year w_year_ind, with the year's budget to the period; w_sequence 'D' orders by description.
-- @w_sequence varchar
-- @w_acct_nof varchar
-- @w_acct_not varchar
-- @w_co varchar
-- @w_section varchar
-- @w_data varchar
-- @w_year_ind varchar
-- @w_per_no int
SELECT c.gl_acct_no, c.gl_descript, c.gl_acct_code, c.gl_work_unit,
  round(ifnull((SELECT sum(glf_amount) FROM gl_history WHERE glf_acct_no = c.gl_acct_no AND glf_year_ind = ifnull(@w_year_ind, 'C')
    AND glf_pno = @w_per_no), 0), 2) AS period_amount,
  round(ifnull((SELECT sum(glf_amount) FROM gl_history WHERE glf_acct_no = c.gl_acct_no AND glf_year_ind = ifnull(@w_year_ind, 'C')
    AND glf_pno <= @w_per_no), 0), 2) AS ytd_amount,
  round((SELECT ifnull(glc_cyb_1, 0) * (@w_per_no >= 1) + ifnull(glc_cyb_2, 0) * (@w_per_no >= 2) + ifnull(glc_cyb_3, 0) * (@w_per_no >= 3)
    + ifnull(glc_cyb_4, 0) * (@w_per_no >= 4) + ifnull(glc_cyb_5, 0) * (@w_per_no >= 5) + ifnull(glc_cyb_6, 0) * (@w_per_no >= 6)
    + ifnull(glc_cyb_7, 0) * (@w_per_no >= 7) + ifnull(glc_cyb_8, 0) * (@w_per_no >= 8) + ifnull(glc_cyb_9, 0) * (@w_per_no >= 9)
    + ifnull(glc_cyb_10, 0) * (@w_per_no >= 10) + ifnull(glc_cyb_11, 0) * (@w_per_no >= 11) + ifnull(glc_cyb_12, 0) * (@w_per_no >= 12)
    + ifnull(glc_cyb_13, 0) * (@w_per_no >= 13) FROM ChartControl WHERE glc_acct_no = c.gl_acct_no AND ifnull(@w_year_ind, 'C') = 'C'), 2) AS ytd_budget
FROM Chart c
WHERE (ifnull(@w_acct_nof, '') = '' OR c.gl_acct_no >= @w_acct_nof) AND (ifnull(@w_acct_not, '') = '' OR c.gl_acct_no <= @w_acct_not)
  AND (ifnull(@w_co, '') = '' OR c.gl_co = @w_co) AND (ifnull(@w_section, '') = '' OR c.gl_section = @w_section)
ORDER BY CASE WHEN @w_sequence = 'D' THEN c.gl_descript END, c.gl_acct_no;
