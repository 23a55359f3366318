-- Stand-in for the database procedure: one open bring-up (BringUpsDataSet.To_Do_List); no row for an unknown
-- or actioned one.
-- @p_tdl_item_no int
SELECT * FROM vw_BringUps WHERE tdl_item_no = @p_tdl_item_no AND wt_actioned = 'N';
