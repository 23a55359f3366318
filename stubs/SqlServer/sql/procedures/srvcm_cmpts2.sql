-- Stand-in for the database procedure: the trust statements of the matters in p_matter_list (comma separated) for a
-- period, as srvcm_cmpts reads one matter's (all trust banks): per matter its opening balance, then each
-- transaction with the balance held after it.
-- @p_matter_list varchar
-- @p_date_from datetime
-- @p_date_to datetime
SELECT m.cma_matter, m.cma_desc, m.cma_client, c.cm_name AS client_name, @p_date_from AS date_from, @p_date_to AS date_to, NULL AS mt_date,
  'Opening balance' AS mt_nar, NULL AS mt_ref_no, NULL AS mt_tr_type, NULL AS receipt, NULL AS payment,
  (SELECT -ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = m.cma_matter AND mt_date < @p_date_from) AS balance, 0 AS line
FROM Matter m LEFT JOIN Client c ON c.cm_client_no = m.cma_client
WHERE dbo.fn_lookup(m.cma_matter, replace(@p_matter_list, ' ', ''), ',') > 0
UNION ALL
SELECT m.cma_matter, m.cma_desc, m.cma_client, c.cm_name, @p_date_from, @p_date_to, t.mt_date, t.mt_nar, t.mt_ref_no, t.mt_tr_type,
  CASE WHEN t.mt_amount < 0 THEN -t.mt_amount END, CASE WHEN t.mt_amount > 0 THEN t.mt_amount END,
  (SELECT -sum(x.mt_amount) FROM Trust_History x WHERE x.mt_matter = t.mt_matter AND (x.mt_date < t.mt_date OR (x.mt_date = t.mt_date AND x.mt_ID <= t.mt_ID))),
  t.mt_ID
FROM Trust_History t JOIN Matter m ON m.cma_matter = t.mt_matter LEFT JOIN Client c ON c.cm_client_no = m.cma_client
WHERE dbo.fn_lookup(t.mt_matter, replace(@p_matter_list, ' ', ''), ',') > 0 AND t.mt_date >= @p_date_from AND t.mt_date <= @p_date_to
ORDER BY 1, 7, 13;
