-- Stand-in for the database procedure: file requests by requester, status, item and status date range (an empty
-- or zero filter, or a null date, matches all), with the item's description, newest first, at most p_max_records
-- (0: all), only of items whose security level is one of the caller's or none.
-- @p_request_by varchar
-- @p_status varchar
-- @p_file_ind varchar
-- @p_file_no int
-- @p_user_id varchar
-- @p_sec_levels varchar
-- @p_max_records int
-- @p_status_date_from datetime
-- @p_status_date_to datetime
SELECT r.*, dbo.fn_rm_item_name(r.fr_file_ind, r.fr_file_no) AS item_desc FROM File_Requests r
WHERE (ifnull(@p_request_by, '') = '' OR r.fr_request_by = @p_request_by)
  AND (ifnull(@p_status, '') = '' OR r.fr_status = @p_status)
  AND (ifnull(@p_file_ind, '') = '' OR r.fr_file_ind = @p_file_ind)
  AND (ifnull(@p_file_no, 0) = 0 OR r.fr_file_no = @p_file_no)
  AND (@p_status_date_from IS NULL OR r.fr_status_date >= @p_status_date_from)
  AND (@p_status_date_to IS NULL OR r.fr_status_date <= @p_status_date_to)
  AND (dbo.fn_rm_sec_level(r.fr_file_ind, r.fr_file_no) = '' OR instr(ifnull(@p_sec_levels, ''), dbo.fn_rm_sec_level(r.fr_file_ind, r.fr_file_no)) > 0)
ORDER BY r.fr_request_date DESC, r.fr_id DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
