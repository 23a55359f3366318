-- Stand-in for the database procedure: the transactions of an audit of journal type p_jrnl_type (empty: any), if the
-- audit has status p_audit_status (empty: any).
-- @p_audit_no int
-- @p_jrnl_type varchar
-- @p_audit_status varchar
-- @p_max_records int
SELECT h.* FROM gl_history h JOIN AuditHistory a ON a.au_audit_no = h.glf_audit_no
WHERE h.glf_audit_no = @p_audit_no AND (ifnull(@p_jrnl_type, '') = '' OR h.glf_type = @p_jrnl_type)
  AND (ifnull(@p_audit_status, '') = '' OR a.au_status = @p_audit_status)
ORDER BY h.glf_jrnl_no, h.glf_br_trans_no, h.glf_ID LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
