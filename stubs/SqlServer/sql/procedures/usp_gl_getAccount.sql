-- Stand-in for the database procedure: the account a user typed, by its number or else the start of its description.
-- @p_input varchar
SELECT * FROM Chart WHERE gl_acct_no = @p_input
UNION ALL
SELECT * FROM Chart WHERE gl_descript LIKE @p_input || '%' AND NOT EXISTS (SELECT 1 FROM Chart WHERE gl_acct_no = @p_input);
