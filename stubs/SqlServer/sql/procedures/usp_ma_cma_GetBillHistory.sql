-- Stand-in for the database procedure: a matter's debtors ledger from p_mb_date on, in order (at most p_max_records;
-- 0 no limit).
-- @p_mb_matter int
-- @p_mb_date datetime
-- @p_max_records int = 0
SELECT * FROM Bill_History WHERE mb_matter = @p_mb_matter AND mb_date >= @p_mb_date ORDER BY mb_date, mb_ID
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;
