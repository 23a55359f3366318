-- Stand-in for the database procedure: the release details held for a deed (file number = dr_RSN): its release
-- fields and action date with its latest issue movement (id, action date, date moved, to, recipient, delivery
-- location, remarks); no row for an unknown deed.
-- @p_file_no int
SELECT d.dr_RSN, d.dr_act_date, d.dr_rel_to, d.dr_rel_entity_id, d.dr_sname, d.dr_date_rel, d.dr_rel_status, d.dr_reason,
  m.mv_ID, m.mv_act_date, m.mv_date_moved, m.mv_to, m.mv_to_resource_id, m.mv_to_entity_id, m.mv_delivery_loc, m.mv_remarks
FROM Deeds d LEFT JOIN Movements m ON m.mv_ID = (SELECT max(mv_ID) FROM Movements WHERE mv_item_type = 'D' AND mv_item_no = d.dr_RSN AND mv_type IN ('I', 'P'))
WHERE d.dr_RSN = @p_file_no;
