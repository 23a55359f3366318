-- Stand-in for the database procedure: deletes one attribute value if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_ma_act_date datetime
-- @p_ma_act_user varchar
-- @p_ma_id int
SELECT 'The attribute value was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Matter_Att_Values WHERE ma_ID = @p_ma_id AND ma_act_date = @p_ma_act_date);
DELETE FROM Matter_Att_Values WHERE ma_ID = @p_ma_id;
