-- Stand-in for the database procedure: the credentials mapped to connection p_con_id, by description.
-- @p_con_id int
SELECT ClientInfo_Credentials.* FROM ClientInfo_Credentials JOIN ClientInfo_Credentials_Mapping ON map_crd_id = crd_id
WHERE map_con_id = @p_con_id ORDER BY crd_description, crd_id;
