-- Stand-in for the database procedure: the debtors ledger (bills, adjustments, receipts) kept for an archived matter
-- p_mb_matter, oldest first.
-- @p_mb_matter int
SELECT * FROM Bill_History WHERE mb_matter = @p_mb_matter ORDER BY mb_date, mb_ID;
