-- Stand-in for the database procedure: the statement of a debt collection matter: one line per transaction
-- (w_option 'O': only those since the last payment) with the running balance, the matter, client and debtor,
-- and the message w_message to print on it.
-- @w_matter int
-- @w_option varchar
-- @w_message varchar
SELECT m.cma_matter, m.cma_desc, m.cma_client, c.cm_name AS client_name, p.cmp_person AS debtor_no, d.cm_name AS debtor_name,
  h.mdh_date, h.mdh_type, h.mdh_details, h.mdh_ref_no, h.mdh_amount, h.mdh_collection_fees,
  (SELECT sum(CASE x.mdh_type WHEN 'P' THEN -x.mdh_amount ELSE x.mdh_amount END) FROM DebtHistory x
   WHERE x.mdh_matter = h.mdh_matter AND (x.mdh_date < h.mdh_date OR (x.mdh_date = h.mdh_date AND x.mdh_id <= h.mdh_id))) AS balance,
  @w_message AS message
FROM Matter m
JOIN DebtHistory h ON h.mdh_matter = m.cma_matter
LEFT JOIN Client c ON c.cm_client_no = m.cma_client
LEFT JOIN VMatterParty1 p ON p.cmp_ID = (SELECT min(cmp_ID) FROM VMatterParty1 WHERE cmp_matter = m.cma_matter AND cmp_type = 'DEBTOR')
LEFT JOIN Client d ON d.cm_client_no = p.cmp_person
WHERE m.cma_matter = @w_matter
  AND (upper(ifnull(@w_option, '')) <> 'O' OR h.mdh_id >= ifnull((SELECT max(mdh_id) FROM DebtHistory WHERE mdh_matter = @w_matter AND mdh_type = 'P'), 0))
ORDER BY h.mdh_date, h.mdh_id;
