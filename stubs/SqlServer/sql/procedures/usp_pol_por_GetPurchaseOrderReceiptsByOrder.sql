-- Stand-in for the database procedure: the receipts of all lines of a purchase order.
-- @p_por_po_id int
SELECT * FROM Purchase_Order_Receipts WHERE por_po_id = @p_por_po_id ORDER BY por_pol_id, por_id;
