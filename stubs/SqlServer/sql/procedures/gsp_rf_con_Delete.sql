-- Stand-in for the database procedure: deletes one client connection, with its mappings and usage log, if its
-- action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_con_act_date datetime
-- @p_con_act_user varchar
-- @p_con_id int
SELECT 'The connection was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ClientInfo_Connections WHERE con_id = @p_con_id AND con_act_date = @p_con_act_date);
DELETE FROM ClientInfo_Credentials_Mapping WHERE map_con_id = @p_con_id;
DELETE FROM ClientInfo_Connections_Usage WHERE conu_con_id = @p_con_id;
DELETE FROM ClientInfo_Connections WHERE con_id = @p_con_id;
