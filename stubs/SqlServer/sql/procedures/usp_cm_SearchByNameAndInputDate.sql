-- Stand-in for the database procedure: entities whose names hold every word of p_search, added (cm_ins_date)
-- between the two dates (a null date leaves that side open), with their ids, names, type, phone, e-mail and
-- suburb, by name, at most p_max_records (0: all).
-- @p_search varchar
-- @p_max_records int
-- @p_ins_date_from datetime
-- @p_ins_date_to datetime
SELECT c.cm_client_no, c.cm_file_no, c.cm_init_name, c.cm_sname, c.cm_type, c.cm_bus_phone, c.cm_email_address, c.cm_email_address1, c.cm_msuburb
FROM Client c WHERE dbo.fn_rm_has_words(ifnull(c.cm_init_name, '') || ' ' || ifnull(c.cm_name, '') || ' ' || ifnull(c.cm_sname, ''), @p_search)
  AND (@p_ins_date_from IS NULL OR date(c.cm_ins_date) >= date(@p_ins_date_from)) AND (@p_ins_date_to IS NULL OR date(c.cm_ins_date) <= date(@p_ins_date_to))
ORDER BY c.cm_init_name, c.cm_client_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
