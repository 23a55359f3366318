-- Stand-in for the database procedure: the client access records of entity p_client_no.
-- @p_client_no varchar
SELECT * FROM Client_Access WHERE ca_entity_no = @p_client_no ORDER BY ca_id;
