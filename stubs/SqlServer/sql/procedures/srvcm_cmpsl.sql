-- Stand-in for the database procedure: the transaction statement of the matters numbered w_matterf to w_mattert as at
-- w_mc_date (FormsDataSet.FormData): per matter its costs (time entries, type T, only when w_time is 'Y'; w_option
-- 'U' unbilled costs only), its debtors ledger and its trust ledger, each line with its kind, date, reference,
-- narrative and amount, in date order.
-- @w_matterf int
-- @w_mattert int
-- @w_mc_date datetime
-- @w_time varchar
-- @w_option varchar
SELECT m.cma_matter, m.cma_desc, c.cm_name AS client_name, x.kind, x.tr_date, x.ref_no, x.tr_type, x.narrative, x.amount
FROM Matter m LEFT JOIN Client c ON c.cm_client_no = m.cma_client
JOIN (SELECT mc_matter AS matter, 'Cost' AS kind, mc_date AS tr_date, mc_binv AS ref_no, mc_tr_type AS tr_type, mc_nar AS narrative, mc_amount AS amount, mc_ID AS id
      FROM Cost_History WHERE mc_date <= @w_mc_date AND mc_tr_type <> 'AD' AND (@w_time = 'Y' OR mc_tr_type <> 'T')
        AND (ifnull(@w_option, '') <> 'U' OR ifnull(mc_bill_flag, '') = '')
      UNION ALL
      SELECT mb_matter, 'Debtors', mb_date, mb_apply_inv, mb_tr_type, mb_nar, mb_amount, mb_ID FROM Bill_History WHERE mb_date <= @w_mc_date
      UNION ALL
      SELECT mt_matter, 'Trust', mt_date, mt_ref_no, mt_tr_type, mt_nar, -mt_amount, mt_ID FROM Trust_History WHERE mt_date <= @w_mc_date) x
  ON x.matter = m.cma_matter
WHERE m.cma_matter BETWEEN @w_matterf AND @w_mattert
ORDER BY m.cma_matter, x.tr_date, x.kind, x.id;
