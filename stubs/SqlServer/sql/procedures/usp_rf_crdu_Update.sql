-- Stand-in for the database procedure: logs one use of credential p_crd_id (who, when, from which machine, Windows
-- user and network address); error 50000 for an unknown credential.
-- @p_crd_id int
-- @p_res_no varchar
-- @p_time datetime
-- @p_machine_name varchar
-- @p_windows_name varchar
-- @p_network_address varchar
SELECT 'The credential ' || @p_crd_id || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ClientInfo_Credentials WHERE crd_id = @p_crd_id);
INSERT INTO ClientInfo_Credentials_Usage (crdu_crd_id, crdu_res_no, crdu_time, crdu_machine_name, crdu_windows_name, crdu_network_address)
VALUES (@p_crd_id, @p_res_no, @p_time, @p_machine_name, @p_windows_name, @p_network_address);
