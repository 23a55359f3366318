-- Stand-in for the database procedure: the bills of a matter (p_by 'MATTER') or a debtor ('DEBTOR') whose
-- @p_by varchar
-- @p_moi_matter int
-- @p_moi_billing_entity varchar
-- number starts with p_moi_ref_no, at most p_max_records.
-- @p_moi_ref_no varchar
-- @p_max_records int
SELECT o.*, m.cma_desc, c.cm_name AS billing_entity_name FROM OpenItem o LEFT JOIN Matter m ON m.cma_matter = o.moi_matter
LEFT JOIN Client c ON c.cm_client_no = o.moi_billing_entity
WHERE ((@p_by LIKE 'MATTER%' AND o.moi_matter = @p_moi_matter) OR (@p_by = 'DEBTOR' AND o.moi_billing_entity = @p_moi_billing_entity)) AND o.moi_ref_no LIKE @p_moi_ref_no || '%'
ORDER BY o.moi_ref_no LIMIT @p_max_records;
