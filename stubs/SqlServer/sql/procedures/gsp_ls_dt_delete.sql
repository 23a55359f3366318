-- Stand-in for the database procedure: deletes one data type if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_dt_act_user varchar
-- @p_dt_act_date datetime OUTPUT
-- @p_dt_id int
SELECT 'The data type was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_DataTypes WHERE dt_id = @p_dt_id AND dt_act_date = @p_dt_act_date);
DELETE FROM ls_DataTypes WHERE dt_id = @p_dt_id;
