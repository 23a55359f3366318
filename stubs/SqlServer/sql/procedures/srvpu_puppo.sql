-- Stand-in for the database procedure: the print data of the purchase orders whose ids the list w_idx names (e.g.
-- '12,13'): one row per line, with the order's header, the provider's name and address, and who printed it.
-- @w_idx varchar
-- @w_login_user varchar
SELECT o.po_id, o.po_date, o.po_date_required, o.po_ref_no, o.po_status, o.po_contact, o.po_delivery_address,
  o.po_delivery_instructions, o.po_matter, o.po_provider, c.cm_name AS provider_name, c.cm_mstreet_name1 AS provider_street,
  c.cm_msuburb AS provider_suburb, c.cm_mstate AS provider_state, c.cm_mpost_code AS provider_postcode,
  l.pol_id, l.pol_details, l.pol_class, l.pol_qty_ordered, l.pol_unit_cost, l.pol_unit_gst, l.pol_total_cost, l.pol_total_gst,
  (SELECT sum(pol_total_cost) FROM Purchase_Order_Lines WHERE pol_po_id = o.po_id) AS po_total_cost,
  (SELECT sum(pol_total_gst) FROM Purchase_Order_Lines WHERE pol_po_id = o.po_id) AS po_total_gst,
  @w_login_user AS printed_by
FROM Purchase_Orders o JOIN Purchase_Order_Lines l ON l.pol_po_id = o.po_id LEFT JOIN Client c ON c.cm_client_no = o.po_provider
WHERE instr(',' || replace(@w_idx, ' ', '') || ',', ',' || o.po_id || ',') > 0
ORDER BY o.po_id, l.pol_id;
