-- Stand-in for the database procedure: the adjustment notices of the debtors journals from w_mbt_jrnl_nof to
-- w_mbt_jrnl_not: each journal entry with its bill, debtor and the bill's balance now.
-- @w_mbt_jrnl_nof varchar
-- @w_mbt_jrnl_not varchar
SELECT b.mb_jrnl_no AS journal, b.mb_matter AS matter, m.cma_desc AS matter_desc, o.moi_billing_entity AS debtor, c.cm_name AS debtor_name,
  b.mb_apply_inv AS bill, b.mb_date AS date, b.mb_nar AS narrative, b.mb_amount AS amount, o.moi_balance AS bill_balance
FROM Bill_History b LEFT JOIN OpenItem o ON o.moi_matter = b.mb_matter AND o.moi_ref_no = b.mb_apply_inv
LEFT JOIN Matter m ON m.cma_matter = b.mb_matter LEFT JOIN Client c ON c.cm_client_no = o.moi_billing_entity
WHERE b.mb_jrnl_no BETWEEN @w_mbt_jrnl_nof AND @w_mbt_jrnl_not ORDER BY b.mb_jrnl_no, b.mb_ID;
