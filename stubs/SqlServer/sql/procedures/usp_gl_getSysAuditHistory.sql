-- Stand-in for the database procedure: the system audits (posting runs) of a type and status (empty: any), newest first;
-- p_search_option 'N' from audit number p_audit_no down, 'D' from date p_audit_date back, any other every audit.
-- @p_search_option varchar
-- @p_audit_type varchar
-- @p_audit_status varchar
-- @p_audit_date datetime
-- @p_audit_no int
-- @p_max_records int
SELECT a.au_audit_no AS audit_no, a.au_type AS audit_type, a.au_status AS audit_status, a.au_date AS audit_date, a.au_user AS audit_user,
  (SELECT count(*) FROM gl_history WHERE glf_audit_no = a.au_audit_no) AS gl_count
FROM AuditHistory a
WHERE (ifnull(@p_audit_type, '') = '' OR a.au_type = @p_audit_type)
  AND (ifnull(@p_audit_status, '') = '' OR a.au_status = @p_audit_status)
  AND (ifnull(@p_search_option, '') <> 'N' OR a.au_audit_no <= @p_audit_no)
  AND (ifnull(@p_search_option, '') <> 'D' OR date(a.au_date) <= date(@p_audit_date))
ORDER BY a.au_audit_no DESC LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
