-- Stand-in for the database procedure: the purchase orders of a status dated from p_po_date on, newest first, with their
-- line count and total cost.
-- @p_po_status varchar
-- @p_po_date datetime
-- @p_max_records int
SELECT o.*, (SELECT count(*) FROM Purchase_Order_Lines WHERE pol_po_id = o.po_id) AS po_lines,
  (SELECT ifnull(sum(pol_total_cost), 0) FROM Purchase_Order_Lines WHERE pol_po_id = o.po_id) AS po_total_cost
FROM Purchase_Orders o
WHERE o.po_status = @p_po_status AND o.po_date >= date(@p_po_date)
ORDER BY o.po_id DESC LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
