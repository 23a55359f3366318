-- Stand-in for the database procedure: the receipt of a list of movements (comma-separated ids): each movement
-- with its item's description and the names of the resource and entity it went to, in the order of the list.
-- @p_mv_id_list varchar
SELECT m.mv_ID, m.mv_type, m.mv_item_type, m.mv_item_no, m.mv_part_no, dbo.fn_rm_item_name(m.mv_item_type, m.mv_item_no) AS item_desc,
  m.mv_date_moved, m.mv_to, m.mv_to_resource_id, r.re_descript AS to_resource_name, m.mv_to_entity_id, c.cm_init_name AS to_entity_name,
  m.mv_delivery_loc, m.mv_remarks, m.mv_Officer_Id
FROM Movements m LEFT JOIN Resources r ON r.re_res_no = m.mv_to_resource_id LEFT JOIN Client c ON c.cm_client_no = m.mv_to_entity_id
WHERE instr(',' || replace(ifnull(@p_mv_id_list, ''), ' ', '') || ',', ',' || m.mv_ID || ',') > 0
ORDER BY instr(',' || replace(ifnull(@p_mv_id_list, ''), ' ', '') || ',', ',' || m.mv_ID || ',');
