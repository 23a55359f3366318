-- Stand-in for the database procedure: the debtors statements of the listed matters (comma separated) up to w_mc_date,
-- one after the other: their bills (debits), the
-- receipts and debtors journals applied to them (credits, or debits when negative), transactions left off
-- statements (mb_flag 'X') aside.
-- @w_matter_list varchar
-- @w_mc_date datetime
SELECT o.moi_matter AS matter, m.cma_desc AS matter_desc, o.moi_billing_entity AS debtor, c.cm_name AS debtor_name, o.moi_ref_no AS bill,
  o.moi_date AS date, 'Bill' AS description, o.moi_total_debits AS debit, NULL AS credit, o.moi_balance AS bill_balance
FROM OpenItem o LEFT JOIN Matter m ON m.cma_matter = o.moi_matter LEFT JOIN Client c ON c.cm_client_no = o.moi_billing_entity
WHERE ',' || replace(@w_matter_list, ' ', '') || ',' LIKE '%,' || o.moi_matter || ',%' AND o.moi_date <= @w_mc_date
UNION ALL
SELECT a.cstd_matter, m.cma_desc, o.moi_billing_entity, c.cm_name, a.cstd_apply_inv, a.cstd_date, a.cstd_details,
  CASE WHEN a.cstd_amount < 0 THEN -a.cstd_amount END, CASE WHEN a.cstd_amount > 0 THEN a.cstd_amount END, o.moi_balance
FROM Receipt_Allocations a JOIN OpenItem o ON o.moi_ref_no = a.cstd_apply_inv AND o.moi_matter = a.cstd_matter
LEFT JOIN Matter m ON m.cma_matter = a.cstd_matter LEFT JOIN Client c ON c.cm_client_no = o.moi_billing_entity
WHERE ',' || replace(@w_matter_list, ' ', '') || ',' LIKE '%,' || a.cstd_matter || ',%' AND a.cstd_date <= @w_mc_date
UNION ALL
SELECT b.mb_matter, m.cma_desc, o.moi_billing_entity, c.cm_name, b.mb_apply_inv, b.mb_date, b.mb_nar,
  CASE WHEN b.mb_amount > 0 THEN b.mb_amount END, CASE WHEN b.mb_amount < 0 THEN -b.mb_amount END, o.moi_balance
FROM Bill_History b JOIN OpenItem o ON o.moi_ref_no = b.mb_apply_inv AND o.moi_matter = b.mb_matter
LEFT JOIN Matter m ON m.cma_matter = b.mb_matter LEFT JOIN Client c ON c.cm_client_no = o.moi_billing_entity
WHERE ',' || replace(@w_matter_list, ' ', '') || ',' LIKE '%,' || b.mb_matter || ',%' AND b.mb_date <= @w_mc_date AND ifnull(b.mb_flag, '') <> 'X'
ORDER BY 1, 6, 5;
