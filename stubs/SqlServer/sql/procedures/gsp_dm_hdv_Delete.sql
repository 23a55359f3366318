-- Stand-in for the database procedure: deletes one Hotdocs variable mapping if its action date is still the
-- one read (error 50000 if not).
-- @p_action varchar
-- @p_hdv_act_date datetime
-- @p_hdv_act_user varchar
-- @p_hdv_id int
SELECT 'The Hotdocs variable was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Hotdocs_Variables WHERE hdv_id = @p_hdv_id AND hdv_act_date = @p_hdv_act_date);
DELETE FROM Hotdocs_Variables WHERE hdv_id = @p_hdv_id;
