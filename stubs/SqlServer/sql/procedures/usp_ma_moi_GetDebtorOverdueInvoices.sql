-- Stand-in for the database procedure: the bills overdue by at least p_days_overdue days (past the bill date and the
-- debtor's credit terms, else 30 days) owing at least p_min_bal, of the debtors (p_type 'D') or matters (otherwise)
-- from p_key_from to p_key_to whose matter's method of payment lies from p_mop_from to p_mop_to; matters holding
-- trust money are left out unless p_ignore_trust is 'Y'. At most p_max_records.
-- @p_by varchar
-- @p_moi_matter int
-- @p_type varchar
-- @p_key_from varchar
-- @p_key_to varchar
-- @p_mop_from varchar
-- @p_mop_to varchar
-- @p_min_bal decimal
-- @p_ignore_trust varchar
-- @p_days_overdue int
-- @p_max_records int
SELECT o.*, m.cma_desc, c.cm_name AS billing_entity_name FROM OpenItem o LEFT JOIN Matter m ON m.cma_matter = o.moi_matter
LEFT JOIN Client c ON c.cm_client_no = o.moi_billing_entity
WHERE o.moi_balance > 0 AND o.moi_balance >= ifnull(@p_min_bal, 0)
  AND julianday('now', 'localtime') - julianday(date(o.moi_date, '+' || ifnull(CAST(nullif(c.cm_credit_terms, '') AS int), 30) || ' days')) >= ifnull(@p_days_overdue, 0)
  AND ((@p_type = 'D' AND o.moi_billing_entity BETWEEN @p_key_from AND @p_key_to)
       OR (@p_type <> 'D' AND o.moi_matter BETWEEN CAST(@p_key_from AS int) AND CAST(@p_key_to AS int)))
  AND ifnull(m.cma_mop, '') BETWEEN ifnull(@p_mop_from, '') AND ifnull(@p_mop_to, '')
  AND (@p_ignore_trust = 'Y' OR (SELECT ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = o.moi_matter) >= 0)
ORDER BY o.moi_billing_entity, o.moi_matter, o.moi_date LIMIT @p_max_records;
