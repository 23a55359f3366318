-- Stand-in for the database procedure: an account's budgets (current, prior and next year, by period).
-- @p_acct_no varchar
SELECT * FROM ChartControl WHERE glc_acct_no = @p_acct_no;
