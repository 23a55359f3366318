-- Stand-in for the database procedure: all purchase orders dated from p_po_date on, without the closed ones (status C) unless
-- p_po_closed is 'Y', newest first, with their line count and total cost.
-- @p_po_date datetime
-- @p_po_closed varchar
-- @p_max_records int
SELECT o.*, (SELECT count(*) FROM Purchase_Order_Lines WHERE pol_po_id = o.po_id) AS po_lines,
  (SELECT ifnull(sum(pol_total_cost), 0) FROM Purchase_Order_Lines WHERE pol_po_id = o.po_id) AS po_total_cost
FROM Purchase_Orders o
WHERE o.po_date >= date(@p_po_date) AND (ifnull(@p_po_closed, 'N') = 'Y' OR ifnull(o.po_status, '') <> 'C')
ORDER BY o.po_id DESC LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
