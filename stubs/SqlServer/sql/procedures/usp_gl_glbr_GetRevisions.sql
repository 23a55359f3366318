-- Stand-in for the database procedure: the budget revisions of an account for a year, newest last.
-- @p_glbr_acct_no varchar
-- @p_glbr_ybd datetime
SELECT * FROM BudgetRevisions WHERE glbr_acct_no = @p_glbr_acct_no AND date(glbr_ybd) = date(@p_glbr_ybd)
ORDER BY CAST(glbr_pno AS int), glbr_id;
