-- Stand-in for the database procedure: the accounts of a company (empty: all) from the sub account given on.
-- @p_gl_co varchar
-- @p_gl_sub_acct_no varchar
-- @p_max_records int
SELECT * FROM Chart WHERE (ifnull(@p_gl_co, '') = '' OR gl_co = @p_gl_co) AND gl_sub_acct_no >= ifnull(@p_gl_sub_acct_no, '')
ORDER BY gl_sub_acct_no, gl_acct_no LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
