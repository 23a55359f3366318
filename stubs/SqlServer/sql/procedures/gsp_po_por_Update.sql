-- Stand-in for the database procedure: records a receipt of goods against a line of a purchase order ('Add'; error 50000
-- for a line not on that order). 'Modify' of a receipt (no id is sent) changes nothing.
-- @p_action varchar
-- @p_por_id int
-- @p_por_po_id int
-- @p_por_pol_id varchar
-- @p_por_date varchar
-- @p_por_qty_received decimal
-- @p_por_received_as_ordered varchar
-- @p_por_notes varchar
-- @p_por_act_date varchar
-- @p_por_act_user varchar
SELECT 'Line ' || ifnull(@p_por_pol_id, '') || ' is not on purchase order ' || ifnull(@p_por_po_id, '') || '.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Purchase_Order_Lines WHERE pol_id = @p_por_pol_id AND pol_po_id = @p_por_po_id);
INSERT INTO Purchase_Order_Receipts (por_po_id, por_pol_id, por_date, por_qty_received, por_received_as_ordered, por_notes,
  por_act_date, por_act_user)
SELECT @p_por_po_id, @p_por_pol_id, @p_por_date, @p_por_qty_received, @p_por_received_as_ordered, @p_por_notes,
  strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @p_por_act_user
WHERE @p_action = 'Add';
