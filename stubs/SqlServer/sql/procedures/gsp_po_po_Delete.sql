-- Stand-in for the database procedure: deletes a purchase order with its lines and receipts if its action date is still
-- the one read (error 50000 if not).
-- @p_action varchar
-- @p_po_act_date datetime
-- @p_po_act_user varchar
-- @p_po_id int
SELECT 'The purchase order was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Purchase_Orders WHERE po_id = @p_po_id AND po_act_date = @p_po_act_date);
DELETE FROM Purchase_Order_Receipts WHERE por_po_id = @p_po_id;
DELETE FROM Purchase_Order_Lines WHERE pol_po_id = @p_po_id;
DELETE FROM Purchase_Orders WHERE po_id = @p_po_id;
