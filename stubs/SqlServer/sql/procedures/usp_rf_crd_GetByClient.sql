-- Stand-in for the database procedure: the credentials of client (entity) p_client_no, by description.
-- @p_client_no varchar
SELECT * FROM ClientInfo_Credentials WHERE crd_client_no = @p_client_no ORDER BY crd_description, crd_id;
