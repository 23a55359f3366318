-- Stand-in for the database procedure: deletes one case if its action date is still the one read
-- (error 50000 if not), recording it in the audit trail (AuditTrail, table ls_MatterCases, action 'Delete', its
-- description as the old value) where usp_ls_cma_AuditDeleted finds it.
-- @p_action varchar
-- @p_lcma_act_user varchar
-- @p_lcma_act_date datetime OUTPUT
-- @p_lcma_matter int
SELECT 'The case was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_MatterCases WHERE lcma_matter = @p_lcma_matter AND lcma_act_date = @p_lcma_act_date);
INSERT INTO AuditTrail (at_table, at_id, at_key, at_date, at_user, at_action, at_field, at_old_value, at_new_value)
SELECT 'ls_MatterCases', lcma_matter, CAST(lcma_matter AS text), strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @p_lcma_act_user,
  'Delete', 'lcma_desc', lcma_desc, NULL
FROM ls_MatterCases WHERE lcma_matter = @p_lcma_matter;
DELETE FROM ls_MatterCases WHERE lcma_matter = @p_lcma_matter;
