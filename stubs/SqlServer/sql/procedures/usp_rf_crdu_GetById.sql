-- Stand-in for the database procedure: the latest p_max_records uses of credential p_crd_id, newest first (all of them
-- when p_max_records is 0 or less).
-- @p_crd_id int
-- @p_max_records int = 0
SELECT * FROM ClientInfo_Credentials_Usage WHERE crdu_crd_id = @p_crd_id ORDER BY crdu_time DESC, crdu_id DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
