-- Stand-in for the database procedure: a bank's reconciliation adjustments, in date order.
-- @p_bank_no varchar
SELECT * FROM Bank_Rec_Adjustments WHERE bra_bank_no = @p_bank_no ORDER BY bra_date, bra_id;
