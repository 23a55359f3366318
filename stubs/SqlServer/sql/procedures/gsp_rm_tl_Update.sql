-- Stand-in for the database procedure: saves one tech library item under its number (from sequence TL). p_action
-- 'Add' inserts it (a number in use fails as the key does), 'Modify' updates it if its action date is still the
-- one read (error 50000 if not); both stamp a new action date.
-- @p_action varchar
-- @p_item_no int
-- @p_tl_act_date datetime
-- @p_tl_act_user varchar
-- @p_tl_author7 varchar
-- @p_tl_date_op datetime
-- @p_tl_desc7 varchar
-- @p_tl_edition varchar
-- @p_tl_ext_ref varchar
-- @p_tl_mat_type varchar
-- @p_tl_pub_place varchar
-- @p_tl_publisher varchar
-- @p_tl_remarks7 varchar
-- @p_tl_status varchar
-- @p_tl_status_date datetime
-- @p_tl_store_ind varchar
-- @p_tl_subject7 varchar
-- @p_tl_contents varchar
-- @p_tl_review_date datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The tech library item was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Tech_Library WHERE Item_No = @p_item_no AND tl_act_date = @p_tl_act_date);
INSERT INTO Tech_Library (Item_No, tl_act_date, tl_act_user, tl_author7, tl_contents, tl_date_op, tl_desc7, tl_edition, tl_ext_ref, tl_mat_type,
  tl_pub_place, tl_publisher, tl_remarks7, tl_review_date, tl_status, tl_status_date, tl_store_ind, tl_subject7)
SELECT @p_item_no, @now, @p_tl_act_user, @p_tl_author7, @p_tl_contents, @p_tl_date_op, @p_tl_desc7, @p_tl_edition, @p_tl_ext_ref, @p_tl_mat_type,
  @p_tl_pub_place, @p_tl_publisher, @p_tl_remarks7, @p_tl_review_date, @p_tl_status, @p_tl_status_date, @p_tl_store_ind, @p_tl_subject7
WHERE @p_action = 'Add';
UPDATE Tech_Library SET tl_act_date = @now, tl_act_user = @p_tl_act_user, tl_author7 = @p_tl_author7, tl_contents = @p_tl_contents,
  tl_date_op = @p_tl_date_op, tl_desc7 = @p_tl_desc7, tl_edition = @p_tl_edition, tl_ext_ref = @p_tl_ext_ref, tl_mat_type = @p_tl_mat_type,
  tl_pub_place = @p_tl_pub_place, tl_publisher = @p_tl_publisher, tl_remarks7 = @p_tl_remarks7, tl_review_date = @p_tl_review_date,
  tl_status = @p_tl_status, tl_status_date = @p_tl_status_date, tl_store_ind = @p_tl_store_ind, tl_subject7 = @p_tl_subject7
WHERE @p_action = 'Modify' AND Item_No = @p_item_no;
