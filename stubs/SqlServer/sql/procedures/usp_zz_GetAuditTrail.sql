-- Stand-in for the database procedure: the audit trail (AuditTrail) of the record p_id of table p_table (or, when
-- p_key is not '', of the record with that key), newest change first. p_user_id is the user asking.
-- @p_table varchar
-- @p_id int
-- @p_key varchar = ''
-- @p_user_id varchar
SELECT * FROM AuditTrail
WHERE at_table = @p_table AND (CASE WHEN ifnull(@p_key, '') = '' THEN at_id = @p_id ELSE at_key = @p_key END)
ORDER BY at_date DESC, at_audit_id DESC;
