-- Stand-in for the database procedure: the connections of client (entity) p_client_no, by description.
-- @p_client_no varchar
SELECT * FROM ClientInfo_Connections WHERE con_client_no = @p_client_no ORDER BY con_description, con_id;
