-- Stand-in for the database procedure: the bank deposit listings, newest first, with their receipts' count and
-- total, at most p_max_records; only those without a folio yet when p_only_bdls_for_folio_gen.
-- @p_max_records int
-- @p_only_bdls_for_folio_gen bit
SELECT l.bdl_id, l.bdl_bank_no, b.bk_name, l.bdl_date, l.bdl_folio_no, l.bdl_act_user, l.bdl_act_date,
  (SELECT count(*) FROM Receipt r WHERE r.csr_bdl_id = l.bdl_id) AS bdl_count,
  (SELECT ifnull(sum(csr_amount), 0) FROM Receipt r WHERE r.csr_bdl_id = l.bdl_id) AS bdl_amount
FROM Bank_Deposit_Listings l LEFT JOIN Bank b ON b.bk_bank = l.bdl_bank_no
WHERE NOT @p_only_bdls_for_folio_gen OR ifnull(l.bdl_folio_no, 0) = 0
ORDER BY l.bdl_date DESC, l.bdl_id DESC LIMIT @p_max_records;
