-- Stand-in for the database procedure: records one movement of an item (file indicator, number, part) that must
-- exist, returning its id in p_mv_id. An issue (I, P) marks the item's waiting request of the recipient issued
-- (status I) and, for a deed, records the release (to, entity, short name, date, p_issue_type as release status);
-- a return (R) completes the item's issued requests (status C), records a deed's return date and gives the next
-- waiting request of the item in p_next_file_request (0 when none).
-- @p_mv_act_user varchar
-- @p_mv_date_moved datetime
-- @p_mv_id int OUTPUT
-- @p_mv_item_type varchar
-- @p_mv_item_no int
-- @p_mv_part_no int
-- @p_mv_officer_id varchar
-- @p_mv_remarks varchar
-- @p_mv_to varchar
-- @p_mv_type varchar
-- @p_mv_to_resource_id varchar
-- @p_mv_to_entity_id varchar
-- @p_mv_delivery_loc varchar
-- @p_issue_to_client_sname varchar
-- @p_issue_type varchar
-- @p_next_file_request int OUTPUT
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'There is no item ' || ifnull(@p_mv_item_type, '') || ' ' || ifnull(@p_mv_item_no, '') || ' to move.' AS "@error"
WHERE dbo.fn_rm_item_name(@p_mv_item_type, @p_mv_item_no) IS NULL;
INSERT INTO Movements (mv_Officer_Id, mv_act_date, mv_date_moved, mv_delivery_loc, mv_item_no, mv_item_type, mv_part_no, mv_remarks, mv_to,
  mv_to_entity_id, mv_to_resource_id, mv_type)
VALUES (@p_mv_officer_id, @now, @p_mv_date_moved, @p_mv_delivery_loc, @p_mv_item_no, @p_mv_item_type, @p_mv_part_no, @p_mv_remarks, @p_mv_to,
  @p_mv_to_entity_id, @p_mv_to_resource_id, @p_mv_type);
SELECT last_insert_rowid() AS "@p_mv_id";
UPDATE File_Requests SET fr_status = 'I', fr_status_date = @now, fr_issue_by = @p_mv_officer_id, fr_issue_date = @p_mv_date_moved,
  fr_act_date = @now, fr_act_user = @p_mv_act_user
WHERE fr_id = (SELECT fr_id FROM File_Requests WHERE @p_mv_type IN ('I', 'P') AND fr_status = 'Q' AND fr_file_ind = @p_mv_item_type
  AND fr_file_no = @p_mv_item_no AND ifnull(fr_file_part, 0) = ifnull(@p_mv_part_no, 0)
  AND (ifnull(@p_mv_to_resource_id, '') <> '' AND fr_required_by_resource_id = @p_mv_to_resource_id
    OR ifnull(@p_mv_to_entity_id, '') <> '' AND fr_required_by_entity_id = @p_mv_to_entity_id)
  ORDER BY fr_required_date, fr_id LIMIT 1);
UPDATE File_Requests SET fr_status = 'C', fr_status_date = @now, fr_act_date = @now, fr_act_user = @p_mv_act_user
WHERE @p_mv_type = 'R' AND fr_status = 'I' AND fr_file_ind = @p_mv_item_type AND fr_file_no = @p_mv_item_no
  AND ifnull(fr_file_part, 0) = ifnull(@p_mv_part_no, 0);
SELECT ifnull((SELECT fr_id FROM File_Requests WHERE fr_status = 'Q' AND fr_file_ind = @p_mv_item_type AND fr_file_no = @p_mv_item_no
  AND ifnull(fr_file_part, 0) = ifnull(@p_mv_part_no, 0) ORDER BY fr_required_date, fr_id LIMIT 1), 0) AS "@p_next_file_request"
WHERE @p_mv_type = 'R';
UPDATE Deeds SET dr_action = 'Release', dr_date_rel = @p_mv_date_moved, dr_rel_to = @p_mv_to, dr_rel_entity_id = nullif(@p_mv_to_entity_id, ''),
  dr_sname = @p_issue_to_client_sname, dr_rel_status = CASE WHEN ifnull(@p_issue_type, '') = '' THEN dr_rel_status ELSE @p_issue_type END,
  dr_act_date = @now, dr_act_user = @p_mv_act_user
WHERE @p_mv_item_type = 'D' AND @p_mv_type IN ('I', 'P') AND dr_RSN = @p_mv_item_no;
UPDATE Deeds SET dr_action = 'Return', dr_date_ret = @p_mv_date_moved, dr_act_date = @now, dr_act_user = @p_mv_act_user
WHERE @p_mv_item_type = 'D' AND @p_mv_type = 'R' AND dr_RSN = @p_mv_item_no;
