-- Stand-in for the database procedure: the connection with id p_con_id.
-- @p_con_id int
SELECT * FROM ClientInfo_Connections WHERE con_id = @p_con_id;
