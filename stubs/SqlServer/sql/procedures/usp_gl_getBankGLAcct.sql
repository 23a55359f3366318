-- Stand-in for the database procedure: the GL account of a bank (the account of the chart whose gl_bank is the bank).
-- @p_glb_bk_code varchar
SELECT gl_acct_no FROM Chart WHERE gl_bank = @p_glb_bk_code ORDER BY gl_acct_no LIMIT 1;
