-- Stand-in for the database procedure: the attributes of an entity, by type and code.
-- @p_cl_client_no varchar
SELECT * FROM EntityAttributes WHERE cl_client_no = @p_cl_client_no ORDER BY cl_type, cl_attr, cl_id;
