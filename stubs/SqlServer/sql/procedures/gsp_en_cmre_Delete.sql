-- Stand-in for the database procedure: deletes one relationship if its action date is still the one read
-- (error 50000 if not), keeping it in RelatedEntitiesHistory with the date it ended.
-- @p_action varchar
-- @p_cmre_act_date datetime
-- @p_cmre_act_user varchar
-- @p_cmre_id int
SELECT 'The relationship was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM RelatedEntities WHERE cmre_id = @p_cmre_id AND cmre_act_date = @p_cmre_act_date);
INSERT INTO RelatedEntitiesHistory (cmrh_cmre_id, cmrh_parent, cmrh_child, cmrh_reason, cmrh_remarks, cmrh_date_from, cmrh_date_to, cmrh_act_user)
SELECT cmre_id, cmre_parent, cmre_child, cmre_reason, cmre_remarks, cmre_act_date, strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @p_cmre_act_user
FROM RelatedEntities WHERE cmre_id = @p_cmre_id;
DELETE FROM RelatedEntities WHERE cmre_id = @p_cmre_id;
