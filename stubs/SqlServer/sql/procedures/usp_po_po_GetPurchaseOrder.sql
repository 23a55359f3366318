-- Stand-in for the database procedure: one purchase order's header.
-- @p_po_id int
SELECT * FROM Purchase_Orders WHERE po_id = @p_po_id;
