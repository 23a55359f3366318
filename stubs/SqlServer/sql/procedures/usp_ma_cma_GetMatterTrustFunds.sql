-- Stand-in for the database procedure: a matter's trust money by fund (MatterTrustFundsDataSet.TrustControl): what
-- each fund holds (the negated ledger), what of it has not cleared yet (Trust_Control) and its last transaction.
-- @p_mtc_matter int
SELECT t.mt_matter AS mtc_matter, t.mt_fund_no AS mtc_fund_no, -sum(t.mt_amount) AS mtc_balance,
  ifnull((SELECT mtc_amount FROM Trust_Control WHERE mtc_matter = t.mt_matter AND mtc_fund_no = t.mt_fund_no), 0) AS mtc_uncleared,
  max(t.mt_date) AS mtc_last_date
FROM Trust_History t WHERE t.mt_matter = @p_mtc_matter
GROUP BY t.mt_matter, t.mt_fund_no ORDER BY t.mt_fund_no;
