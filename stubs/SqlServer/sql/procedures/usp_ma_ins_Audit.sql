-- Stand-in for the database procedure: the audit history of the instalment arrangements of matter p_ins_matter, as
-- gsp_ma_ins_Update and gsp_ma_ins_Delete record it (AuditTrail, table Installment, keyed by matter), newest change
-- first, each with the arrangement's bill while it exists. p_ins_act_user is the user asking.
-- @p_ins_matter int
-- @p_ins_act_user varchar
SELECT i.ins_ref_no, a.* FROM AuditTrail a LEFT JOIN Installment i ON i.ins_ID = a.at_id
WHERE a.at_table = 'Installment' AND a.at_key = CAST(@p_ins_matter AS text)
ORDER BY a.at_date DESC, a.at_audit_id DESC;
