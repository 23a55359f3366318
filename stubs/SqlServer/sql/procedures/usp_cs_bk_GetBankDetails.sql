-- Stand-in for the database procedure: the bank p_bank_no with its type and balances, in the columns BankBalanceDetails names.
-- @p_bank_no varchar
SELECT bk_bank AS BankNo, bk_name AS BankTitle, bk_type AS Type,
       bk_cash_balance AS BalanceOnCashBasis, bk_accrual_balance AS BalanceOnAccrualBasis
FROM Bank WHERE bk_bank = @p_bank_no;
