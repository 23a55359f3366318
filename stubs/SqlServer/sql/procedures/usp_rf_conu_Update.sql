-- Stand-in for the database procedure: logs one use of connection p_con_id (who, when, from which machine, Windows
-- user and network address); error 50000 for an unknown connection.
-- @p_con_id int
-- @p_res_no varchar
-- @p_time datetime
-- @p_machine_name varchar
-- @p_windows_name varchar
-- @p_network_address varchar
SELECT 'The connection ' || @p_con_id || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ClientInfo_Connections WHERE con_id = @p_con_id);
INSERT INTO ClientInfo_Connections_Usage (conu_con_id, conu_res_no, conu_time, conu_machine_name, conu_windows_name, conu_network_address)
VALUES (@p_con_id, @p_res_no, @p_time, @p_machine_name, @p_windows_name, @p_network_address);
