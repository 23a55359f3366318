-- Stand-in for the database procedure: changes one movement if its action date is still the one read (error
-- 50000 if not), stamping a new one.
-- @p_action varchar
-- @p_mv_act_date varchar
-- @p_mv_act_user varchar
-- @p_mv_date_moved varchar
-- @p_mv_delivery_loc varchar
-- @p_mv_id int
-- @p_mv_item_no varchar
-- @p_mv_item_type varchar
-- @p_mv_officer_id varchar
-- @p_mv_part_no varchar
-- @p_mv_remarks varchar
-- @p_mv_to varchar
-- @p_mv_to_entity_id varchar
-- @p_mv_to_resource_id varchar
-- @p_mv_type varchar
SELECT 'The movement was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Movements WHERE mv_ID = @p_mv_id AND mv_act_date = @p_mv_act_date);
UPDATE Movements SET mv_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), mv_date_moved = @p_mv_date_moved,
  mv_delivery_loc = @p_mv_delivery_loc, mv_item_no = @p_mv_item_no, mv_item_type = @p_mv_item_type, mv_Officer_Id = @p_mv_officer_id,
  mv_part_no = @p_mv_part_no, mv_remarks = @p_mv_remarks, mv_to = @p_mv_to, mv_to_entity_id = @p_mv_to_entity_id,
  mv_to_resource_id = @p_mv_to_resource_id, mv_type = @p_mv_type
WHERE mv_ID = @p_mv_id;
