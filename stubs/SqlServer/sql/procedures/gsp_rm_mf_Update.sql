-- Stand-in for the database procedure: saves one missing file report. p_action 'Add' inserts it (insert date and
-- user as the action's), 'Modify' updates it if its action date is still the one read (error 50000 if not);
-- both stamp a new action date. The item must exist.
-- @p_action varchar
-- @p_mf_act_date datetime
-- @p_mf_act_user varchar
-- @p_mf_file_ind varchar
-- @p_mf_file_no int
-- @p_mf_file_part int
-- @p_mf_id int
-- @p_mf_remarks varchar
-- @p_mf_status varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'There is no item ' || ifnull(@p_mf_file_ind, '') || ' ' || ifnull(@p_mf_file_no, '') || '.' AS "@error"
WHERE dbo.fn_rm_item_name(@p_mf_file_ind, @p_mf_file_no) IS NULL;
SELECT 'The missing file record was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Missing_Files WHERE mf_id = @p_mf_id AND mf_act_date = @p_mf_act_date);
INSERT INTO Missing_Files (mf_act_date, mf_act_user, mf_file_ind, mf_file_no, mf_file_part, mf_ins_date, mf_ins_user, mf_remarks, mf_status)
SELECT @now, @p_mf_act_user, @p_mf_file_ind, @p_mf_file_no, @p_mf_file_part, @now, @p_mf_act_user, @p_mf_remarks, @p_mf_status
WHERE @p_action = 'Add';
UPDATE Missing_Files SET mf_act_date = @now, mf_act_user = @p_mf_act_user, mf_file_ind = @p_mf_file_ind, mf_file_no = @p_mf_file_no,
  mf_file_part = @p_mf_file_part, mf_remarks = @p_mf_remarks, mf_status = @p_mf_status
WHERE @p_action = 'Modify' AND mf_id = @p_mf_id;
