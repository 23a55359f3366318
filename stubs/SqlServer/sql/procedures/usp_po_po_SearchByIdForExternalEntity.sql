-- Stand-in for the database procedure: one purchase order, if it was issued to the outside provider p_entity_id.
-- @p_po_id int
-- @p_entity_id varchar
SELECT o.*, (SELECT count(*) FROM Purchase_Order_Lines WHERE pol_po_id = o.po_id) AS po_lines,
  (SELECT ifnull(sum(pol_total_cost), 0) FROM Purchase_Order_Lines WHERE pol_po_id = o.po_id) AS po_total_cost
FROM Purchase_Orders o WHERE o.po_id = @p_po_id AND o.po_provider = @p_entity_id;
