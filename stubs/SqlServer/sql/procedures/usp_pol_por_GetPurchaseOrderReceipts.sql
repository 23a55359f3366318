-- Stand-in for the database procedure: the receipts of one line of a purchase order.
-- @p_por_pol_id int
SELECT * FROM Purchase_Order_Receipts WHERE por_pol_id = @p_por_pol_id ORDER BY por_id;
