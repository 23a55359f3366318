-- Stand-in for the database procedure: saves one line of a purchase order: 'Add' inserts it on order p_pol_po_id (error
-- 50000 for an unknown order), 'Modify' updates line p_pol_id if its action date is still the one read.
-- @p_action varchar
-- @p_pol_id int
-- @p_pol_po_id int
-- @p_pol_exp_type varchar
-- @p_pol_matter varchar
-- @p_pol_gl_acct_no varchar
-- @p_pol_class varchar
-- @p_pol_qty_ordered decimal
-- @p_pol_unit_cost decimal
-- @p_pol_unit_gst decimal
-- @p_pol_total_cost decimal
-- @p_pol_total_gst decimal
-- @p_pol_details varchar
-- @p_pol_act_date varchar
-- @p_pol_act_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Purchase order ' || ifnull(@p_pol_po_id, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Purchase_Orders WHERE po_id = @p_pol_po_id);
SELECT 'The purchase order line was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Purchase_Order_Lines WHERE pol_id = @p_pol_id AND pol_act_date = @p_pol_act_date);
INSERT INTO Purchase_Order_Lines (pol_po_id, pol_exp_type, pol_matter, pol_gl_acct_no, pol_class, pol_qty_ordered, pol_unit_cost,
  pol_unit_gst, pol_total_cost, pol_total_gst, pol_details, pol_act_date, pol_act_user)
SELECT @p_pol_po_id, @p_pol_exp_type, @p_pol_matter, @p_pol_gl_acct_no, @p_pol_class, @p_pol_qty_ordered, @p_pol_unit_cost,
  @p_pol_unit_gst, @p_pol_total_cost, @p_pol_total_gst, @p_pol_details, @now, @p_pol_act_user
WHERE @p_action = 'Add';
UPDATE Purchase_Order_Lines SET pol_exp_type = @p_pol_exp_type, pol_matter = @p_pol_matter, pol_gl_acct_no = @p_pol_gl_acct_no,
  pol_class = @p_pol_class, pol_qty_ordered = @p_pol_qty_ordered, pol_unit_cost = @p_pol_unit_cost, pol_unit_gst = @p_pol_unit_gst,
  pol_total_cost = @p_pol_total_cost, pol_total_gst = @p_pol_total_gst, pol_details = @p_pol_details, pol_act_date = @now,
  pol_act_user = @p_pol_act_user
WHERE @p_action = 'Modify' AND pol_id = @p_pol_id;
