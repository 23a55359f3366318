-- Stand-in for the database procedure: one trust fund of a matter, as usp_ma_cma_GetMatterTrustFunds reads them.
-- @p_mtc_matter int
-- @p_mtc_fund_no varchar
SELECT t.mt_matter AS mtc_matter, t.mt_fund_no AS mtc_fund_no, -sum(t.mt_amount) AS mtc_balance,
  ifnull((SELECT mtc_amount FROM Trust_Control WHERE mtc_matter = t.mt_matter AND mtc_fund_no = t.mt_fund_no), 0) AS mtc_uncleared,
  max(t.mt_date) AS mtc_last_date
FROM Trust_History t WHERE t.mt_matter = @p_mtc_matter AND ifnull(t.mt_fund_no, '') = ifnull(@p_mtc_fund_no, '')
GROUP BY t.mt_matter, t.mt_fund_no;
