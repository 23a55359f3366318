-- Stand-in for the database procedure: the accounts from the number given on, in number order.
-- @p_gl_acct_no varchar
-- @p_max_records int
SELECT * FROM Chart WHERE gl_acct_no >= ifnull(@p_gl_acct_no, '')
ORDER BY gl_acct_no LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
