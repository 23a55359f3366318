-- Stand-in for the database procedure: the debtor statement lines of the debtors (billing entities) from w_nof to
-- w_not:
-- their bills dated from w_dateFrom to w_mc_date that owe more than w_value (w_option 'A' takes paid bills too), of
-- matters whose method of payment lies from w_mopf to w_mopt, by debtor and date.
-- @w_nof varchar
-- @w_not varchar
-- @w_value decimal
-- @w_mc_date datetime
-- @w_option varchar
-- @w_mopf varchar
-- @w_mopt varchar
-- @w_no_daysf int
-- @w_no_dayst int
-- @w_dateFrom datetime
SELECT o.moi_billing_entity AS debtor, c.cm_name AS debtor_name, o.moi_matter AS matter, m.cma_desc AS matter_desc, o.moi_ref_no AS bill,
  o.moi_date AS date, o.moi_total_debits AS billed, o.moi_total_credits AS paid, o.moi_balance AS balance
FROM OpenItem o LEFT JOIN Matter m ON m.cma_matter = o.moi_matter LEFT JOIN Client c ON c.cm_client_no = o.moi_billing_entity
WHERE o.moi_billing_entity BETWEEN @w_nof AND @w_not AND o.moi_date BETWEEN @w_dateFrom AND @w_mc_date
  AND (@w_option = 'A' OR o.moi_balance > ifnull(@w_value, 0)) AND ifnull(m.cma_mop, '') BETWEEN ifnull(@w_mopf, '') AND ifnull(@w_mopt, '')
ORDER BY o.moi_billing_entity, o.moi_date, o.moi_ref_no;
