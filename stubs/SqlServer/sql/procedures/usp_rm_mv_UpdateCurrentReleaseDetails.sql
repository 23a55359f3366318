-- Stand-in for the database procedure: changes the release details of a deed (file number = dr_RSN) and of its
-- latest issue movement, if both action dates are still the ones read (error 50000 if not); returns the
-- movement's id in p_mv_ID.
-- @p_file_no int
-- @p_act_user varchar
-- @p_dr_act_date datetime
-- @p_mv_act_date datetime
-- @p_mv_date_moved datetime
-- @p_mv_delivery_loc varchar
-- @p_mv_officer_id varchar
-- @p_mv_remarks varchar
-- @p_mv_to varchar
-- @p_mv_to_resource_id varchar
-- @p_mv_to_entity_id varchar
-- @p_issue_to_client_sname varchar
-- @p_issue_type varchar
-- @p_mv_ID int OUTPUT
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now",
  (SELECT max(mv_ID) FROM Movements WHERE mv_item_type = 'D' AND mv_item_no = @p_file_no AND mv_type IN ('I', 'P')) AS "@p_mv_ID";
SELECT 'The deed was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Deeds WHERE dr_RSN = @p_file_no AND dr_act_date = @p_dr_act_date);
SELECT 'The deed has no release to change.' AS "@error" WHERE @p_mv_ID IS NULL;
SELECT 'The movement was changed by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Movements WHERE mv_ID = @p_mv_ID AND mv_act_date = @p_mv_act_date);
UPDATE Movements SET mv_act_date = @now, mv_date_moved = @p_mv_date_moved, mv_delivery_loc = @p_mv_delivery_loc, mv_Officer_Id = @p_mv_officer_id,
  mv_remarks = @p_mv_remarks, mv_to = @p_mv_to, mv_to_resource_id = @p_mv_to_resource_id, mv_to_entity_id = @p_mv_to_entity_id
WHERE mv_ID = @p_mv_ID;
UPDATE Deeds SET dr_date_rel = @p_mv_date_moved, dr_rel_to = @p_mv_to, dr_rel_entity_id = nullif(@p_mv_to_entity_id, ''),
  dr_sname = @p_issue_to_client_sname, dr_rel_status = CASE WHEN ifnull(@p_issue_type, '') = '' THEN dr_rel_status ELSE @p_issue_type END,
  dr_act_date = @now, dr_act_user = @p_act_user
WHERE dr_RSN = @p_file_no;
