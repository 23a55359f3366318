-- Stand-in for the database procedure: saves one box. p_action 'Add' inserts it (returning the new bx_id), 'Modify'
-- updates it if its action date is still the one read (error 50000 if not); both return the new action date.
-- @p_action varchar
-- @p_bx_act_user varchar
-- @p_bx_act_date datetime OUTPUT
-- @p_bx_id int OUTPUT
-- @p_bx_box_no varchar(20)
-- @p_bx_location varchar(30)
-- @p_bx_matter_no int
-- @p_bx_recd_date datetime
-- @p_bx_recd_from varchar(50)
-- @p_bx_remarks varchar(50)
-- @p_bx_ret_date datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The box was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_Boxes WHERE bx_id = @p_bx_id AND bx_act_date = @p_bx_act_date) AND @p_action = 'Modify';
INSERT INTO ls_Boxes (bx_box_no, bx_location, bx_matter_no, bx_recd_date, bx_recd_from, bx_remarks, bx_ret_date, bx_act_date, bx_act_user)
SELECT @p_bx_box_no, @p_bx_location, @p_bx_matter_no, @p_bx_recd_date, @p_bx_recd_from, @p_bx_remarks, @p_bx_ret_date, @now, @p_bx_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_bx_id" WHERE @p_action = 'Add';
UPDATE ls_Boxes SET bx_box_no = @p_bx_box_no, bx_location = @p_bx_location, bx_matter_no = @p_bx_matter_no, bx_recd_date = @p_bx_recd_date, bx_recd_from = @p_bx_recd_from, bx_remarks = @p_bx_remarks, bx_ret_date = @p_bx_ret_date, bx_act_date = @now, bx_act_user = @p_bx_act_user
WHERE @p_action = 'Modify' AND bx_id = @p_bx_id;
SELECT @now AS "@p_bx_act_date";
