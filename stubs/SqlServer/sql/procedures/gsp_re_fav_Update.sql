-- Stand-in for the database procedure: saves one favourite (Favourites). p_action 'Add' inserts it, any other
-- action updates row p_fav_id if its action date is still p_fav_act_date (error 50000 if not); both stamp the
-- action date.
-- @p_action varchar
-- @p_fav_id int
-- @p_fav_res_no varchar
-- @p_fav_type varchar
-- @p_fav_file_ind varchar
-- @p_fav_file_no varchar
-- @p_fav_program varchar
-- @p_fav_proc_no varchar
-- @p_fav_website varchar
-- @p_fav_sss_id varchar
-- @p_fav_desc varchar
-- @p_fav_order int
-- @p_fav_auto_open varchar
-- @p_fav_act_date datetime
-- @p_fav_act_user varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The favourite was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Favourites WHERE fav_id = @p_fav_id AND fav_act_date IS @p_fav_act_date);
INSERT INTO Favourites (fav_res_no, fav_type, fav_file_ind, fav_file_no, fav_program, fav_proc_no, fav_website,
  fav_sss_id, fav_desc, fav_order, fav_auto_open, fav_act_user, fav_act_date)
SELECT @p_fav_res_no, @p_fav_type, @p_fav_file_ind, @p_fav_file_no, @p_fav_program, @p_fav_proc_no, @p_fav_website,
  @p_fav_sss_id, @p_fav_desc, @p_fav_order, @p_fav_auto_open, @p_fav_act_user, @now WHERE @p_action = 'Add';
UPDATE Favourites SET fav_res_no = @p_fav_res_no, fav_type = @p_fav_type, fav_file_ind = @p_fav_file_ind, fav_file_no
  = @p_fav_file_no, fav_program = @p_fav_program, fav_proc_no = @p_fav_proc_no, fav_website = @p_fav_website,
  fav_sss_id = @p_fav_sss_id, fav_desc = @p_fav_desc, fav_order = @p_fav_order, fav_auto_open = @p_fav_auto_open,
  fav_act_user = @p_fav_act_user, fav_act_date = @now
WHERE @p_action <> 'Add' AND fav_id = @p_fav_id;
