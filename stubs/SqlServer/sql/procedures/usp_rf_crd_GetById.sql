-- Stand-in for the database procedure: the credential with id p_crd_id.
-- @p_crd_id int
SELECT * FROM ClientInfo_Credentials WHERE crd_id = @p_crd_id;
