-- Stand-in for the database procedure: saves one subject file under its number (from sequence SF). p_action 'Add'
-- inserts it (a number in use fails as the key does), 'Modify' updates it if its action date is still the one
-- read (error 50000 if not); both stamp a new action date.
-- @p_action varchar
-- @p_f_act_date datetime
-- @p_f_act_user varchar
-- @p_f_date_cl varchar
-- @p_f_date_op datetime
-- @p_f_desc7 varchar
-- @p_f_ext_ref varchar
-- @p_f_file_no int
-- @p_f_part_ref int
-- @p_f_ret_code varchar
-- @p_f_sec_level varchar
-- @p_f_store_ind varchar
-- @p_f_type varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The subject file was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Files WHERE f_File_No = @p_f_file_no AND f_act_date = @p_f_act_date);
INSERT INTO Files (f_File_No, f_act_date, f_act_user, f_date_cl, f_date_op, f_desc7, f_ext_ref, f_part_ref, f_ret_code, f_sec_level, f_store_ind, f_type)
SELECT @p_f_file_no, @now, @p_f_act_user, @p_f_date_cl, @p_f_date_op, @p_f_desc7, @p_f_ext_ref, @p_f_part_ref, @p_f_ret_code, @p_f_sec_level,
  @p_f_store_ind, @p_f_type
WHERE @p_action = 'Add';
UPDATE Files SET f_act_date = @now, f_act_user = @p_f_act_user, f_date_cl = @p_f_date_cl, f_date_op = @p_f_date_op, f_desc7 = @p_f_desc7,
  f_ext_ref = @p_f_ext_ref, f_part_ref = @p_f_part_ref, f_ret_code = @p_f_ret_code, f_sec_level = @p_f_sec_level, f_store_ind = @p_f_store_ind,
  f_type = @p_f_type
WHERE @p_action = 'Modify' AND f_File_No = @p_f_file_no;
