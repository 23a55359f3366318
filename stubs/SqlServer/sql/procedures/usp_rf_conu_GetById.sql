-- Stand-in for the database procedure: the latest p_max_records uses of connection p_con_id, newest first (all of them
-- when p_max_records is 0 or less).
-- @p_con_id int
-- @p_max_records int = 0
SELECT * FROM ClientInfo_Connections_Usage WHERE conu_con_id = @p_con_id ORDER BY conu_time DESC, conu_id DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
