-- Stand-in for the database procedure: deletes one data value if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_dtv_act_user varchar
-- @p_dtv_act_date datetime OUTPUT
-- @p_dtv_id int
SELECT 'The data value was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_DataValues WHERE dtv_id = @p_dtv_id AND dtv_act_date = @p_dtv_act_date);
DELETE FROM ls_DataValues WHERE dtv_id = @p_dtv_id;
