-- Stand-in for the database procedure: deletes a bank reconciliation adjustment if its action date is still the one read.
-- @p_action varchar
-- @p_bra_act_date datetime
-- @p_bra_act_user varchar
-- @p_bra_id int
SELECT 'The adjustment was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Bank_Rec_Adjustments WHERE bra_id = @p_bra_id AND bra_act_date = @p_bra_act_date);
DELETE FROM Bank_Rec_Adjustments WHERE bra_id = @p_bra_id;
