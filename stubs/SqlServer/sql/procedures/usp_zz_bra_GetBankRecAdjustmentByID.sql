-- Stand-in for the database procedure: one bank reconciliation adjustment.
-- @p_bra_id int
SELECT * FROM Bank_Rec_Adjustments WHERE bra_id = @p_bra_id;
