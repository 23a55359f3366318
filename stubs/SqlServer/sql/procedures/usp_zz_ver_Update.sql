-- Stand-in for the database procedure: saves a version row (ZVersion): p_action 'Add' inserts it, 'Modify' changes
-- row p_ver_id.
-- @p_action varchar
-- @p_ver_database varchar
-- @p_ver_bus_layer varchar
-- @p_ver_client varchar
-- @p_ver_id int
INSERT INTO ZVersion (ver_database, ver_bus_layer, ver_client)
SELECT @p_ver_database, @p_ver_bus_layer, @p_ver_client WHERE @p_action = 'Add';
UPDATE ZVersion SET ver_database = @p_ver_database, ver_bus_layer = @p_ver_bus_layer, ver_client = @p_ver_client
WHERE @p_action = 'Modify' AND ver_id = @p_ver_id;
