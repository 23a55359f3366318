-- Stand-in for the database procedure: saves one mapping of a credential to a connection (SqlHelper.UpdateRecords:
-- p_ and each column of the table as usp_rf_map_GetByIds returns it; p_map_id in and out). 'Add' inserts it and
-- returns its new map_id (error 50000 unless both exist; a second mapping of the pair fails as a duplicate key);
-- 'Modify' updates it if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_map_id int OUTPUT
-- @p_map_con_id int
-- @p_map_crd_id int
-- @p_map_act_date datetime = NULL
-- @p_map_act_user varchar = NULL
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Connection ' || @p_map_con_id || ' or credential ' || @p_map_crd_id || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ClientInfo_Connections WHERE con_id = @p_map_con_id)
   OR NOT EXISTS (SELECT 1 FROM ClientInfo_Credentials WHERE crd_id = @p_map_crd_id);
SELECT 'The credential mapping was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM ClientInfo_Credentials_Mapping WHERE map_id = @p_map_id AND map_act_date = @p_map_act_date);
INSERT INTO ClientInfo_Credentials_Mapping (map_con_id, map_crd_id, map_act_date, map_act_user)
SELECT @p_map_con_id, @p_map_crd_id, @now, @p_map_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_map_id" WHERE @p_action = 'Add';
UPDATE ClientInfo_Credentials_Mapping SET map_con_id = @p_map_con_id, map_crd_id = @p_map_crd_id, map_act_date = @now, map_act_user = @p_map_act_user
WHERE @p_action = 'Modify' AND map_id = @p_map_id;
