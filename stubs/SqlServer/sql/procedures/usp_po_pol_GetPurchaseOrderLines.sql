-- Stand-in for the database procedure: the lines of a purchase order; p_outstanding 'Y' keeps those not yet received in full.
-- @p_pol_po_id int
-- @p_outstanding varchar = 'N'
SELECT * FROM Purchase_Order_Lines l WHERE l.pol_po_id = @p_pol_po_id AND (ifnull(@p_outstanding, 'N') <> 'Y'
  OR ifnull((SELECT sum(por_qty_received) FROM Purchase_Order_Receipts WHERE por_pol_id = l.pol_id), 0) < ifnull(l.pol_qty_ordered, 0))
ORDER BY l.pol_id;
