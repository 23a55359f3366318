-- Stand-in for the database procedure: the balances of the firm's banks (general and trust), cash and accrual basis.
SELECT bk_bank, bk_name, bk_type, bk_cash_balance, bk_accrual_balance FROM Bank ORDER BY bk_type, bk_bank;
