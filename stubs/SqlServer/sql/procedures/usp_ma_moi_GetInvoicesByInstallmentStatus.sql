-- Stand-in for the database procedure: the bills of a matter (p_by 'MATTER') or a debtor ('DEBTOR') that are
-- @p_by varchar
-- @p_moi_matter int
-- @p_moi_billing_entity varchar
-- paid by instalments, with the instalment arrangement, at most p_max_records.
-- @p_max_records int
SELECT o.*, m.cma_desc, i.ins_installment, i.ins_repayments, i.ins_start_date, i.ins_last_pay_date FROM OpenItem o
JOIN Installment i ON i.ins_matter = o.moi_matter AND i.ins_ref_no = o.moi_ref_no LEFT JOIN Matter m ON m.cma_matter = o.moi_matter
WHERE ((@p_by LIKE 'MATTER%' AND o.moi_matter = @p_moi_matter) OR (@p_by = 'DEBTOR' AND o.moi_billing_entity = @p_moi_billing_entity))
ORDER BY o.moi_date, o.moi_id LIMIT @p_max_records;
