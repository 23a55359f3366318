-- Stand-in for the database procedure: writes one Parameters row: p_action 'Add' inserts it (a new Par_ID), 'Modify' updates the row of p_par_id if its
-- action date is still p_par_act_date (error 50000 if not); both stamp the action date.
-- @p_action varchar
-- @p_par_acct1 varchar
-- @p_par_act_date datetime
-- @p_par_act_usr varchar
-- @p_par_code varchar
-- @p_par_date datetime
-- @p_par_descript varchar
-- @p_par_details_1 varchar
-- @p_par_details_2 varchar
-- @p_par_details_3 varchar
-- @p_par_details_4 varchar
-- @p_par_details7 varchar
-- @p_par_flag varchar
-- @p_par_id int
-- @p_par_num1 decimal
-- @p_par_num2 int
-- @p_par_num3 decimal
-- @p_par_parent varchar
-- @p_par_type varchar
-- @p_par_visible varchar
-- @p_par_tree_parent varchar
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
SELECT 'The parameter was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Parameters WHERE Par_ID = @p_par_id AND par_act_date IS @p_par_act_date);
INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Acct1, Par_Num1, Par_Num2, Par_Num3, Par_Date, Par_Flag,
  Par_parent, par_details_1, par_details_2, par_details_3, par_details_4, par_details7, par_visible, par_tree_parent,
  par_act_date, par_act_usr)
SELECT @p_par_type, @p_par_code, @p_par_descript, @p_par_acct1, @p_par_num1, @p_par_num2, @p_par_num3, @p_par_date, @p_par_flag,
  @p_par_parent, @p_par_details_1, @p_par_details_2, @p_par_details_3, @p_par_details_4, @p_par_details7, @p_par_visible,
  @p_par_tree_parent, @now, @p_par_act_usr
WHERE @p_action = 'Add';
UPDATE Parameters SET Par_Type = @p_par_type, Par_Code = @p_par_code, Par_Descript = @p_par_descript, Par_Acct1 = @p_par_acct1,
  Par_Num1 = @p_par_num1, Par_Num2 = @p_par_num2, Par_Num3 = @p_par_num3, Par_Date = @p_par_date, Par_Flag = @p_par_flag,
  Par_parent = @p_par_parent, par_details_1 = @p_par_details_1, par_details_2 = @p_par_details_2,
  par_details_3 = @p_par_details_3, par_details_4 = @p_par_details_4, par_details7 = @p_par_details7,
  par_visible = @p_par_visible, par_tree_parent = @p_par_tree_parent, par_act_date = @now, par_act_usr = @p_par_act_usr
WHERE @p_action = 'Modify' AND Par_ID = @p_par_id;
