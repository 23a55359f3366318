-- Stand-in for the database procedure: saves one resource skill (Resource_Attr). p_action 'Add' inserts it, any
-- other action updates row p_rea_id if its action date is still p_rea_act_date (error 50000 if not); both stamp
-- the action date.
-- @p_action varchar
-- @p_rea_act_date datetime
-- @p_rea_act_user varchar
-- @p_rea_attr varchar
-- @p_rea_date datetime
-- @p_rea_id int
-- @p_rea_remarks varchar
-- @p_rea_res_no varchar
-- @p_rea_type varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The resource skill was changed or deleted by another user.' AS "@error"
WHERE @p_action <> 'Add' AND NOT EXISTS (SELECT 1 FROM Resource_Attr WHERE rea_ID = @p_rea_id AND rea_act_date IS @p_rea_act_date);
INSERT INTO Resource_Attr (rea_act_user, rea_attr, rea_date, rea_remarks, rea_res_no, rea_type, rea_act_date)
SELECT @p_rea_act_user, @p_rea_attr, @p_rea_date, @p_rea_remarks, @p_rea_res_no, @p_rea_type, @now WHERE @p_action =
  'Add';
UPDATE Resource_Attr SET rea_act_user = @p_rea_act_user, rea_attr = @p_rea_attr, rea_date = @p_rea_date, rea_remarks =
  @p_rea_remarks, rea_res_no = @p_rea_res_no, rea_type = @p_rea_type, rea_act_date = @now
WHERE @p_action <> 'Add' AND rea_ID = @p_rea_id;
