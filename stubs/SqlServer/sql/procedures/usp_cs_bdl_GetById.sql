-- Stand-in for the database procedure: one bank deposit listing with its receipts' count and total.
-- @p_bdl_id int
SELECT l.bdl_id, l.bdl_bank_no, b.bk_name, l.bdl_date, l.bdl_folio_no, l.bdl_act_user, l.bdl_act_date,
  (SELECT count(*) FROM Receipt r WHERE r.csr_bdl_id = l.bdl_id) AS bdl_count,
  (SELECT ifnull(sum(csr_amount), 0) FROM Receipt r WHERE r.csr_bdl_id = l.bdl_id) AS bdl_amount
FROM Bank_Deposit_Listings l LEFT JOIN Bank b ON b.bk_bank = l.bdl_bank_no
WHERE l.bdl_id = @p_bdl_id;
