-- Stand-in for the database procedure: the trust statement of a matter (FormsDataSet.FormData) for a period and
-- trust bank (w_bank empty: all): the opening balance, then each transaction with its receipt or payment and the
-- balance held after it (the trust ledger keeps receipts negative, so the balance held is the negated sum).
-- @w_cma_matter int
-- @w_mc_date datetime
-- @w_mc_date_to datetime
-- @w_bank varchar
SELECT m.cma_matter, m.cma_desc, m.cma_client, c.cm_name AS client_name, @w_mc_date AS date_from, @w_mc_date_to AS date_to, NULL AS mt_date,
  'Opening balance' AS mt_nar, NULL AS mt_ref_no, NULL AS mt_tr_type, NULL AS receipt, NULL AS payment,
  (SELECT -ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = m.cma_matter AND mt_date < @w_mc_date AND (ifnull(@w_bank, '') = '' OR mt_bnk_no = @w_bank)) AS balance
FROM Matter m LEFT JOIN Client c ON c.cm_client_no = m.cma_client WHERE m.cma_matter = @w_cma_matter
UNION ALL
SELECT m.cma_matter, m.cma_desc, m.cma_client, c.cm_name, @w_mc_date, @w_mc_date_to, t.mt_date, t.mt_nar, t.mt_ref_no, t.mt_tr_type,
  CASE WHEN t.mt_amount < 0 THEN -t.mt_amount END, CASE WHEN t.mt_amount > 0 THEN t.mt_amount END,
  (SELECT -sum(x.mt_amount) FROM Trust_History x WHERE x.mt_matter = t.mt_matter AND (ifnull(@w_bank, '') = '' OR x.mt_bnk_no = @w_bank)
     AND (x.mt_date < t.mt_date OR (x.mt_date = t.mt_date AND x.mt_ID <= t.mt_ID)))
FROM Trust_History t JOIN Matter m ON m.cma_matter = t.mt_matter LEFT JOIN Client c ON c.cm_client_no = m.cma_client
WHERE t.mt_matter = @w_cma_matter AND t.mt_date >= @w_mc_date AND t.mt_date <= @w_mc_date_to AND (ifnull(@w_bank, '') = '' OR t.mt_bnk_no = @w_bank);
