-- Stand-in for the database procedure: the GL transactions an audit posted, with their accounts' descriptions.
-- @p_audit_no int
-- @p_max_records int
SELECT h.*, c.gl_descript FROM gl_history h LEFT JOIN Chart c ON c.gl_acct_no = h.glf_acct_no
WHERE h.glf_audit_no = @p_audit_no ORDER BY h.glf_jrnl_no, h.glf_br_trans_no, h.glf_ID
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
