-- Stand-in for the database procedure: a matter's debtors ledger entries against one bill (BillHistoryDataSet), in
-- order (at most p_max_records; 0 no limit).
-- @p_moi_matter int
-- @p_invoice varchar
-- @p_max_records int = 0
SELECT * FROM Bill_History WHERE mb_matter = @p_moi_matter AND mb_apply_inv = @p_invoice ORDER BY mb_date, mb_ID
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;
