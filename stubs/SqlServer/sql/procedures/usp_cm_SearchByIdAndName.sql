-- Stand-in for the database procedure: entities whose client number begins with p_search or whose names hold
-- every word of it (p_for_omnisearch: for the omni search's table, with the same columns), with their ids,
-- names, type, phone, e-mail and suburb, by name, at most p_max_records (0: all).
-- @p_search varchar
-- @p_max_records int
-- @p_for_omnisearch bit
SELECT c.cm_client_no, c.cm_file_no, c.cm_init_name, c.cm_sname, c.cm_type, c.cm_bus_phone, c.cm_email_address, c.cm_email_address1, c.cm_msuburb
FROM Client c WHERE c.cm_client_no LIKE @p_search || '%' OR dbo.fn_rm_has_words(ifnull(c.cm_init_name, '') || ' ' || ifnull(c.cm_name, '') || ' ' || ifnull(c.cm_sname, ''), @p_search)
ORDER BY c.cm_init_name, c.cm_client_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
