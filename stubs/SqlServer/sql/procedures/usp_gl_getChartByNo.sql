-- Stand-in for the database procedure: one account of the chart by its number.
-- @p_gl_acct_no varchar
SELECT * FROM Chart WHERE gl_acct_no = @p_gl_acct_no;
