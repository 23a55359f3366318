-- Stand-in for the database procedure: the open item statement of a matter: its bills still owing (w_option 'U') or
-- all of them (w_option 'A', itemised), each with what it billed, what was paid and what it owes.
-- @w_matter int
-- @w_option varchar
SELECT o.moi_matter AS matter, m.cma_desc AS matter_desc, o.moi_billing_entity AS debtor, c.cm_name AS debtor_name, o.moi_ref_no AS bill,
  o.moi_date AS date, o.moi_total_debits AS billed, o.moi_total_credits AS paid, o.moi_balance AS balance, o.moi_status AS status
FROM OpenItem o LEFT JOIN Matter m ON m.cma_matter = o.moi_matter LEFT JOIN Client c ON c.cm_client_no = o.moi_billing_entity
WHERE o.moi_matter = @w_matter AND (@w_option <> 'U' OR o.moi_balance <> 0)
ORDER BY o.moi_date, o.moi_ref_no;
