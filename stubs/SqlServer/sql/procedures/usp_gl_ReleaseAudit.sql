-- Stand-in for the database procedure: releases the records of a pending audit (status 'P'), so that the next audit
-- run takes them up again; the audit is marked released ('R'). Error 50000 for an audit that is unknown or not pending.
-- @p_audit_no int
SELECT 'Audit ' || @p_audit_no || ' is not a pending audit.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM AuditHistory WHERE au_audit_no = @p_audit_no AND au_status = 'P');
UPDATE gl_history SET glf_audit_no = 0 WHERE glf_audit_no = @p_audit_no;
UPDATE AuditHistory SET au_status = 'R' WHERE au_audit_no = @p_audit_no;
