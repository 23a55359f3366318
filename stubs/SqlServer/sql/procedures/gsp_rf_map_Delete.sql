-- Stand-in for the database procedure: deletes one client credential mapping, if its action date is still the one
-- read (error 50000 if not).
-- @p_action varchar
-- @p_map_act_date datetime
-- @p_map_act_user varchar
-- @p_map_id int
SELECT 'The credential mapping was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ClientInfo_Credentials_Mapping WHERE map_id = @p_map_id AND map_act_date = @p_map_act_date);
DELETE FROM ClientInfo_Credentials_Mapping WHERE map_id = @p_map_id;
