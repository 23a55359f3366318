-- Stand-in for the database procedure: the mapping of credential p_crd_id to connection p_con_id (none if
-- they are not mapped).
-- @p_con_id int
-- @p_crd_id int
SELECT * FROM ClientInfo_Credentials_Mapping WHERE map_con_id = @p_con_id AND map_crd_id = @p_crd_id;
