-- Stand-in for the database procedure: saves one file request. p_action 'Add' inserts it, 'Modify' updates it
-- if its action date is still the one read (error 50000 if not); both stamp a new action date. The requested
-- item must exist.
-- @p_action varchar
-- @p_fr_act_date datetime
-- @p_fr_act_user varchar
-- @p_fr_delivery_loc varchar
-- @p_fr_exp_return_date datetime
-- @p_fr_file_ind varchar
-- @p_fr_file_no int
-- @p_fr_file_part int
-- @p_fr_id int
-- @p_fr_issue_by varchar
-- @p_fr_issue_date varchar
-- @p_fr_reason varchar
-- @p_fr_request_by varchar
-- @p_fr_request_date datetime
-- @p_fr_request_type varchar
-- @p_fr_required_by_entity_id varchar
-- @p_fr_required_by_resource_id varchar
-- @p_fr_required_date datetime
-- @p_fr_status varchar
-- @p_fr_status_date datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'There is no item ' || ifnull(@p_fr_file_ind, '') || ' ' || ifnull(@p_fr_file_no, '') || ' to request.' AS "@error"
WHERE dbo.fn_rm_item_name(@p_fr_file_ind, @p_fr_file_no) IS NULL;
SELECT 'The file request was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM File_Requests WHERE fr_id = @p_fr_id AND fr_act_date = @p_fr_act_date);
INSERT INTO File_Requests (fr_act_date, fr_act_user, fr_delivery_loc, fr_exp_return_date, fr_file_ind, fr_file_no, fr_file_part,
  fr_issue_by, fr_issue_date, fr_reason, fr_request_by, fr_request_date, fr_request_type, fr_required_by_entity_id,
  fr_required_by_resource_id, fr_required_date, fr_status, fr_status_date)
SELECT @now, @p_fr_act_user, @p_fr_delivery_loc, @p_fr_exp_return_date, @p_fr_file_ind, @p_fr_file_no, @p_fr_file_part,
  @p_fr_issue_by, @p_fr_issue_date, @p_fr_reason, @p_fr_request_by, @p_fr_request_date, @p_fr_request_type, @p_fr_required_by_entity_id,
  @p_fr_required_by_resource_id, @p_fr_required_date, @p_fr_status, @p_fr_status_date
WHERE @p_action = 'Add';
UPDATE File_Requests SET fr_act_date = @now, fr_act_user = @p_fr_act_user, fr_delivery_loc = @p_fr_delivery_loc,
  fr_exp_return_date = @p_fr_exp_return_date, fr_file_ind = @p_fr_file_ind, fr_file_no = @p_fr_file_no, fr_file_part = @p_fr_file_part,
  fr_issue_by = @p_fr_issue_by, fr_issue_date = @p_fr_issue_date, fr_reason = @p_fr_reason, fr_request_by = @p_fr_request_by,
  fr_request_date = @p_fr_request_date, fr_request_type = @p_fr_request_type, fr_required_by_entity_id = @p_fr_required_by_entity_id,
  fr_required_by_resource_id = @p_fr_required_by_resource_id, fr_required_date = @p_fr_required_date, fr_status = @p_fr_status,
  fr_status_date = @p_fr_status_date
WHERE @p_action = 'Modify' AND fr_id = @p_fr_id;
