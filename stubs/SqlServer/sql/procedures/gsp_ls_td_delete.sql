-- Stand-in for the database procedure: deletes one their discovery number if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_td_act_user varchar
-- @p_td_act_date datetime OUTPUT
-- @p_td_id int
SELECT 'The their discovery number was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_TheirDiscovery WHERE td_id = @p_td_id AND td_act_date = @p_td_act_date);
DELETE FROM ls_TheirDiscovery WHERE td_id = @p_td_id;
