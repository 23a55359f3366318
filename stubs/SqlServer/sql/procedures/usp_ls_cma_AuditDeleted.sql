-- Stand-in for the database procedure: the deleted cases, as gsp_ls_lcma_delete records them in the audit trail
-- (AuditTrail, table ls_MatterCases), newest first, leaving out cases made again since: the matter, its description,
-- when and by whom it was deleted.
SELECT a.at_id AS lcma_matter, a.at_old_value AS lcma_desc, a.at_date AS deleted_date, a.at_user AS deleted_by
FROM AuditTrail a
WHERE a.at_table = 'ls_MatterCases' AND a.at_action = 'Delete'
  AND NOT EXISTS (SELECT 1 FROM ls_MatterCases c WHERE c.lcma_matter = a.at_id)
ORDER BY a.at_date DESC, a.at_audit_id DESC;
