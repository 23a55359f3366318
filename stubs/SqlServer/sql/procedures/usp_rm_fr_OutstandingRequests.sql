-- Stand-in for the database procedure: the requests for an item (file indicator, number, part) that are still
-- waiting (status Q), the earliest required first.
-- @p_file_ind varchar
-- @p_file_no int
-- @p_file_part int
SELECT fr_id, fr_request_by, fr_request_date, fr_required_date, fr_required_by_resource_id, fr_required_by_entity_id,
  fr_delivery_loc, fr_reason, fr_request_type, fr_status
FROM File_Requests
WHERE fr_file_ind = @p_file_ind AND fr_file_no = @p_file_no AND ifnull(fr_file_part, 0) = ifnull(@p_file_part, 0) AND fr_status = 'Q'
ORDER BY fr_required_date, fr_id;
