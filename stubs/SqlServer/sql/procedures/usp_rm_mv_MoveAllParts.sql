-- Stand-in for the database procedure: records one movement for each part of a file (its File_Parts rows; part 0
-- when it has none), the file must exist. An issue (I) marks the file's waiting requests of the recipient
-- issued; a return (R) records '*** Checked In ***' as the destination, completes the issued requests and gives
-- the file's waiting requests in p_next_file_requests (comma-separated ids). Returns the receipt of the new
-- movements.
-- @p_mv_act_user varchar
-- @p_mv_date_moved datetime
-- @p_mv_delivery_loc varchar
-- @p_mv_item_no int
-- @p_mv_item_type varchar
-- @p_mv_officer_id varchar
-- @p_mv_remarks varchar
-- @p_mv_to varchar
-- @p_mv_to_resource_id varchar
-- @p_mv_to_entity_id varchar
-- @p_issue_to_client_sname varchar
-- @p_mv_type varchar
-- @p_issue_type varchar
-- @p_next_file_requests varchar OUTPUT
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", ifnull((SELECT max(mv_ID) FROM Movements), 0) AS "@last";
SELECT 'There is no item ' || ifnull(@p_mv_item_type, '') || ' ' || ifnull(@p_mv_item_no, '') || ' to move.' AS "@error"
WHERE dbo.fn_rm_item_name(@p_mv_item_type, @p_mv_item_no) IS NULL;
SELECT '*** Checked In ***' AS "@p_mv_to" WHERE @p_mv_type = 'R';
INSERT INTO Movements (mv_Officer_Id, mv_act_date, mv_date_moved, mv_delivery_loc, mv_item_no, mv_item_type, mv_part_no, mv_remarks, mv_to,
  mv_to_entity_id, mv_to_resource_id, mv_type)
SELECT @p_mv_officer_id, @now, @p_mv_date_moved, @p_mv_delivery_loc, @p_mv_item_no, @p_mv_item_type, part, @p_mv_remarks, @p_mv_to,
  @p_mv_to_entity_id, @p_mv_to_resource_id, @p_mv_type
FROM (SELECT fip_part_No AS part FROM File_Parts WHERE fip_File_Ind = @p_mv_item_type AND fip_File_No = @p_mv_item_no
  UNION SELECT 0 WHERE NOT EXISTS (SELECT 1 FROM File_Parts WHERE fip_File_Ind = @p_mv_item_type AND fip_File_No = @p_mv_item_no))
ORDER BY part;
UPDATE File_Requests SET fr_status = 'I', fr_status_date = @now, fr_issue_by = @p_mv_officer_id, fr_issue_date = @p_mv_date_moved,
  fr_act_date = @now, fr_act_user = @p_mv_act_user
WHERE @p_mv_type IN ('I', 'P') AND fr_status = 'Q' AND fr_file_ind = @p_mv_item_type AND fr_file_no = @p_mv_item_no
  AND (ifnull(@p_mv_to_resource_id, '') <> '' AND fr_required_by_resource_id = @p_mv_to_resource_id
    OR ifnull(@p_mv_to_entity_id, '') <> '' AND fr_required_by_entity_id = @p_mv_to_entity_id);
UPDATE File_Requests SET fr_status = 'C', fr_status_date = @now, fr_act_date = @now, fr_act_user = @p_mv_act_user
WHERE @p_mv_type = 'R' AND fr_status = 'I' AND fr_file_ind = @p_mv_item_type AND fr_file_no = @p_mv_item_no;
SELECT ifnull((SELECT group_concat(fr_id, ',') FROM (SELECT fr_id FROM File_Requests WHERE fr_status = 'Q' AND fr_file_ind = @p_mv_item_type
  AND fr_file_no = @p_mv_item_no ORDER BY fr_required_date, fr_id)), '') AS "@p_next_file_requests";
SELECT m.mv_ID, m.mv_type, m.mv_item_type, m.mv_item_no, m.mv_part_no, dbo.fn_rm_item_name(m.mv_item_type, m.mv_item_no) AS item_desc,
  m.mv_date_moved, m.mv_to, m.mv_to_resource_id, r.re_descript AS to_resource_name, m.mv_to_entity_id, c.cm_init_name AS to_entity_name,
  m.mv_delivery_loc, m.mv_remarks, m.mv_Officer_Id
FROM Movements m LEFT JOIN Resources r ON r.re_res_no = m.mv_to_resource_id LEFT JOIN Client c ON c.cm_client_no = m.mv_to_entity_id
WHERE m.mv_ID > @last ORDER BY m.mv_ID;
