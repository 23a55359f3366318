-- Stand-in for the database procedure: saves one part of a file. p_action 'Add' inserts it for a file that exists,
-- numbered next after the file's parts when its number is 0 (a part number in use is refused); 'Modify' updates it
-- if its action date is still the one read (error 50000 if not). Both stamp a new action date.
-- @p_action varchar
-- @p_fip_act_date datetime
-- @p_fip_act_user varchar
-- @p_fip_bc bigint
-- @p_fip_date_op datetime
-- @p_fip_file_ind varchar
-- @p_fip_file_no int
-- @p_fip_id int
-- @p_fip_part_no int
-- @p_fip_remarks varchar
-- @p_fip_store_add varchar
-- @p_fip_store_ind varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'There is no file ' || ifnull(@p_fip_file_ind, '') || ' ' || ifnull(@p_fip_file_no, '') || '.' AS "@error"
WHERE dbo.fn_rm_item_name(@p_fip_file_ind, @p_fip_file_no) IS NULL;
SELECT 'The file part was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM File_Parts WHERE fip_ID = @p_fip_id AND fip_act_date = @p_fip_act_date);
SELECT (SELECT ifnull(max(fip_part_No), 0) + 1 FROM File_Parts WHERE fip_File_Ind = @p_fip_file_ind AND fip_File_No = @p_fip_file_no) AS "@p_fip_part_no"
WHERE @p_action = 'Add' AND ifnull(@p_fip_part_no, 0) = 0;
SELECT 'Part ' || @p_fip_part_no || ' of the file exists already.' AS "@error"
WHERE EXISTS (SELECT 1 FROM File_Parts WHERE fip_File_Ind = @p_fip_file_ind AND fip_File_No = @p_fip_file_no AND fip_part_No = @p_fip_part_no
  AND (@p_action = 'Add' OR fip_ID <> @p_fip_id));
INSERT INTO File_Parts (fip_act_date, fip_act_user, fip_bc, fip_date_op, fip_File_Ind, fip_File_No, fip_part_No, fip_remarks, fip_store_add, fip_store_ind)
SELECT @now, @p_fip_act_user, @p_fip_bc, @p_fip_date_op, @p_fip_file_ind, @p_fip_file_no, @p_fip_part_no, @p_fip_remarks, @p_fip_store_add, @p_fip_store_ind
WHERE @p_action = 'Add';
UPDATE File_Parts SET fip_act_date = @now, fip_act_user = @p_fip_act_user, fip_bc = @p_fip_bc, fip_date_op = @p_fip_date_op,
  fip_File_Ind = @p_fip_file_ind, fip_File_No = @p_fip_file_no, fip_part_No = @p_fip_part_no, fip_remarks = @p_fip_remarks,
  fip_store_add = @p_fip_store_add, fip_store_ind = @p_fip_store_ind
WHERE @p_action = 'Modify' AND fip_ID = @p_fip_id;
