-- Stand-in for the database procedure: an entity's financial summary, one row for each matter of which it is the
-- client: unbilled fees (cost types other than D and AD) and disbursements (D), billed fees and disbursements,
-- the unpaid balance of its bills and the trust money it holds, by matter.
-- @w_entity_id varchar
SELECT m.cma_matter, m.cma_desc, m.cma_status,
  ifnull(sum(CASE WHEN h.mc_tr_type NOT IN ('D', 'AD') AND ifnull(h.mc_bill_flag, '') = '' THEN h.mc_amount END), 0) AS unbilled_fees,
  ifnull(sum(CASE WHEN h.mc_tr_type = 'D' AND ifnull(h.mc_bill_flag, '') = '' THEN h.mc_amount END), 0) AS unbilled_disbursements,
  ifnull(sum(CASE WHEN h.mc_tr_type NOT IN ('D', 'AD') AND h.mc_bill_flag = 'B' THEN h.mc_amount END), 0) AS billed_fees,
  ifnull(sum(CASE WHEN h.mc_tr_type = 'D' AND h.mc_bill_flag = 'B' THEN h.mc_amount END), 0) AS billed_disbursements,
  (SELECT ifnull(sum(moi_balance), 0) FROM OpenItem WHERE moi_matter = m.cma_matter) AS debtors_balance,
  (SELECT -ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = m.cma_matter) AS trust_balance
FROM Matter m LEFT JOIN Cost_History h ON h.mc_matter = m.cma_matter
WHERE m.cma_client = @w_entity_id GROUP BY m.cma_matter ORDER BY m.cma_matter;
