-- Stand-in for the database procedure: one file request, when its item's security level is one of the
-- caller's (p_sec_levels) or the item has none.
-- @p_request_id int
-- @p_user_id varchar
-- @p_sec_levels varchar
SELECT * FROM File_Requests
WHERE fr_id = @p_request_id
  AND (dbo.fn_rm_sec_level(fr_file_ind, fr_file_no) = '' OR instr(ifnull(@p_sec_levels, ''), dbo.fn_rm_sec_level(fr_file_ind, fr_file_no)) > 0);
