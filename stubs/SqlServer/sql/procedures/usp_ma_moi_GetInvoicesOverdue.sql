-- Stand-in for the database procedure: the overdue bills of a matter (p_by 'MATTER') or a debtor ('DEBTOR'):
-- @p_by varchar
-- @p_moi_matter int
-- @p_moi_billing_entity varchar
-- owing and past their due date (the bill date and the debtor's credit terms in days, else 30), at most p_max_records.
-- @p_max_records int
SELECT o.*, m.cma_desc, c.cm_name AS billing_entity_name FROM OpenItem o LEFT JOIN Matter m ON m.cma_matter = o.moi_matter
LEFT JOIN Client c ON c.cm_client_no = o.moi_billing_entity
WHERE ((@p_by LIKE 'MATTER%' AND o.moi_matter = @p_moi_matter) OR (@p_by = 'DEBTOR' AND o.moi_billing_entity = @p_moi_billing_entity)) AND o.moi_balance > 0 AND date(o.moi_date, '+' || ifnull(CAST(nullif(c.cm_credit_terms, '') AS int), 30) || ' days') < date('now', 'localtime')
ORDER BY o.moi_date, o.moi_id LIMIT @p_max_records;
