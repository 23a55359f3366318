-- Stand-in for the database procedure: entities of a client manager, with their ids, names, type, phone, e-mail
-- and suburb, by name, at most p_max_records (0: all).
-- @p_manager varchar
-- @p_max_records int
SELECT c.cm_client_no, c.cm_file_no, c.cm_init_name, c.cm_sname, c.cm_type, c.cm_bus_phone, c.cm_email_address, c.cm_email_address1, c.cm_msuburb
FROM Client c WHERE c.cm_client_manager = @p_manager
ORDER BY c.cm_init_name, c.cm_client_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
