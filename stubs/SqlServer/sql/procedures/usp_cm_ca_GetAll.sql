-- Stand-in for the database procedure: the client access records, by entity, at most p_max_records (0 for all).
-- @p_max_records int = 0
SELECT * FROM Client_Access ORDER BY ca_entity_no, ca_id LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
