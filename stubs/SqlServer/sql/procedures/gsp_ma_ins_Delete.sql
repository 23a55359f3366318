-- Stand-in for the database procedure: deletes an instalment arrangement if its action date is still the one read
-- (error 50000 if not), recording it in the audit trail (AuditTrail, table Installment).
-- @p_action varchar
-- @p_ins_act_date datetime
-- @p_ins_act_user varchar
-- @p_ins_id int
SELECT 'The instalment arrangement was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Installment WHERE ins_ID = @p_ins_id AND ins_act_date = @p_ins_act_date);
INSERT INTO AuditTrail (at_table, at_id, at_key, at_date, at_user, at_action, at_field, at_old_value, at_new_value)
SELECT 'Installment', ins_ID, CAST(ins_matter AS text), strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @p_ins_act_user,
  'Delete', 'ins_installment', ins_installment, NULL FROM Installment WHERE ins_ID = @p_ins_id;
DELETE FROM Installment WHERE ins_ID = @p_ins_id;
