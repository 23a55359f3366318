-- Stand-in for the database procedure: deletes one tech library item if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_item_no int
-- @p_tl_act_date datetime
-- @p_tl_act_user varchar
SELECT 'The tech library item was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Tech_Library WHERE Item_No = @p_item_no AND tl_act_date = @p_tl_act_date);
DELETE FROM Tech_Library WHERE Item_No = @p_item_no;
