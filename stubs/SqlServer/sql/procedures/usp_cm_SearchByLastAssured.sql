-- Stand-in for the database procedure: entities last verified (cm_verified_date) before a date or never, with their
-- ids, names, type, phone, e-mail and suburb, the longest unverified first, at most p_max_records (0: all).
-- @p_date datetime
-- @p_max_records int
SELECT c.cm_client_no, c.cm_file_no, c.cm_init_name, c.cm_sname, c.cm_type, c.cm_bus_phone, c.cm_email_address, c.cm_email_address1, c.cm_msuburb, c.cm_verified_date, c.cm_verified_user
FROM Client c
WHERE c.cm_verified_date IS NULL OR date(c.cm_verified_date) < date(@p_date)
ORDER BY c.cm_verified_date, c.cm_init_name
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
