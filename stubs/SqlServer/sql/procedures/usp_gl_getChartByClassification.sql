-- Stand-in for the database procedure: the accounts of a company (empty: all) whose classification starts with the one given.
-- @p_gl_co varchar
-- @p_gl_acct_code varchar
-- @p_max_records int
SELECT * FROM Chart WHERE (ifnull(@p_gl_co, '') = '' OR gl_co = @p_gl_co) AND gl_acct_code LIKE ifnull(@p_gl_acct_code, '') || '%'
ORDER BY gl_acct_code, gl_acct_no LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
