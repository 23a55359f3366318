-- Stand-in for the database procedure: missing file records by item and status (an empty or zero filter matches
-- all), with the item's description, newest first, at most p_max_records (0: all).
-- @p_file_ind varchar
-- @p_file_no int
-- @p_status varchar
-- @p_max_records int
SELECT m.*, dbo.fn_rm_item_name(m.mf_file_ind, m.mf_file_no) AS item_desc FROM Missing_Files m
WHERE (ifnull(@p_file_ind, '') = '' OR m.mf_file_ind = @p_file_ind) AND (ifnull(@p_file_no, 0) = 0 OR m.mf_file_no = @p_file_no)
  AND (ifnull(@p_status, '') = '' OR m.mf_status = @p_status)
ORDER BY m.mf_ins_date DESC, m.mf_id DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
