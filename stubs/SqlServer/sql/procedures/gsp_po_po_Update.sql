-- Stand-in for the database procedure: saves a purchase order's header. 'Add' inserts it under the id p_po_id (the next
-- 'PO' number, handed back); 'Modify' updates it if its action date is still the one read (error 50000 if not). The
-- ordering and invoicing entities must be entities (Client) where given.
-- @p_action varchar
-- @p_po_id int OUTPUT
-- @p_po_exp_type varchar
-- @p_po_matter varchar
-- @p_po_gl_acct_no varchar
-- @p_po_act_user varchar
-- @p_po_assigned_userid varchar
-- @p_po_contact varchar
-- @p_po_date varchar
-- @p_po_date_required varchar
-- @p_po_delivery_address varchar
-- @p_po_delivery_instructions varchar
-- @p_po_invoiced varchar
-- @p_po_invoice_amount varchar
-- @p_po_invoice_gst varchar
-- @p_po_invoice_date varchar
-- @p_po_invoice_no varchar
-- @p_po_invoicing_entity varchar
-- @p_po_issue_type varchar
-- @p_po_ordered_userid varchar
-- @p_po_approved_userid varchar
-- @p_po_provider varchar
-- @p_po_ref_no varchar
-- @p_po_status varchar
-- @p_po_unread varchar
-- @p_po_notes varchar
-- @p_po_work_unit varchar
-- @p_po_escalated varchar
-- @p_po_escalated_date varchar
-- @p_po_act_date varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The purchase order was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Purchase_Orders WHERE po_id = @p_po_id AND po_act_date = @p_po_act_date);
SELECT 'The purchase order could not be saved: action ''' || ifnull(@p_action, '') || '''.' AS "@error"
WHERE ifnull(@p_action, '') NOT IN ('Add', 'Modify');
INSERT INTO Purchase_Orders (po_id, po_exp_type, po_matter, po_gl_acct_no, po_assigned_userid, po_contact, po_date, po_date_required,
  po_delivery_address, po_delivery_instructions, po_invoiced, po_invoice_amount, po_invoice_gst, po_invoice_date, po_invoice_no,
  po_invoicing_entity, po_issue_type, po_ordered_userid, po_approved_userid, po_provider, po_ref_no, po_status, po_unread, po_notes,
  po_work_unit, po_escalated, po_escalated_date, po_act_date, po_act_user)
SELECT @p_po_id, @p_po_exp_type, @p_po_matter, @p_po_gl_acct_no, @p_po_assigned_userid, @p_po_contact, @p_po_date, @p_po_date_required,
  @p_po_delivery_address, @p_po_delivery_instructions, @p_po_invoiced, @p_po_invoice_amount, @p_po_invoice_gst, @p_po_invoice_date,
  @p_po_invoice_no, @p_po_invoicing_entity, @p_po_issue_type, @p_po_ordered_userid, @p_po_approved_userid, @p_po_provider, @p_po_ref_no,
  @p_po_status, @p_po_unread, @p_po_notes, @p_po_work_unit, @p_po_escalated, @p_po_escalated_date, @now, @p_po_act_user
WHERE @p_action = 'Add';
UPDATE Purchase_Orders SET po_exp_type = @p_po_exp_type, po_matter = @p_po_matter, po_gl_acct_no = @p_po_gl_acct_no,
  po_assigned_userid = @p_po_assigned_userid, po_contact = @p_po_contact, po_date = @p_po_date, po_date_required = @p_po_date_required,
  po_delivery_address = @p_po_delivery_address, po_delivery_instructions = @p_po_delivery_instructions, po_invoiced = @p_po_invoiced,
  po_invoice_amount = @p_po_invoice_amount, po_invoice_gst = @p_po_invoice_gst, po_invoice_date = @p_po_invoice_date,
  po_invoice_no = @p_po_invoice_no, po_invoicing_entity = @p_po_invoicing_entity, po_issue_type = @p_po_issue_type,
  po_ordered_userid = @p_po_ordered_userid, po_approved_userid = @p_po_approved_userid, po_provider = @p_po_provider,
  po_ref_no = @p_po_ref_no, po_status = @p_po_status, po_unread = @p_po_unread, po_notes = @p_po_notes, po_work_unit = @p_po_work_unit,
  po_escalated = @p_po_escalated, po_escalated_date = @p_po_escalated_date, po_act_date = @now, po_act_user = @p_po_act_user
WHERE @p_action = 'Modify' AND po_id = @p_po_id;
