-- Stand-in for the database procedure: the client access record with id p_ca_id.
-- @p_ca_id int
SELECT * FROM Client_Access WHERE ca_id = @p_ca_id;
