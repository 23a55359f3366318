-- Stand-in for the database procedure: deletes one service template (ServiceTemplates), row p_sdt_id, if its
-- action date is still p_sdt_act_date (error 50000 if not, or if the row does not exist).
-- @p_action varchar
-- @p_sdt_act_date datetime
-- @p_sdt_act_user varchar
-- @p_sdt_id int
SELECT 'The service template was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ServiceTemplates WHERE sdt_ID = @p_sdt_id AND sdt_act_date IS @p_sdt_act_date);
DELETE FROM ServiceTemplates WHERE sdt_ID = @p_sdt_id;
