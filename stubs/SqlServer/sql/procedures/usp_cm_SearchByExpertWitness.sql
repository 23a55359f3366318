-- Stand-in for the database procedure: expert witnesses of a kind: the entities that have the attribute p_expert,
-- in p_location (their mailing suburb, state or post code; empty: anywhere), with their ids, names, type, phone,
-- e-mail and suburb, by name, at most p_max_records (0: all).
-- @p_expert varchar
-- @p_location varchar
-- @p_max_records int
SELECT c.cm_client_no, c.cm_file_no, c.cm_init_name, c.cm_sname, c.cm_type, c.cm_bus_phone, c.cm_email_address, c.cm_email_address1, c.cm_msuburb
FROM Client c WHERE EXISTS (SELECT 1 FROM EntityAttributes a WHERE a.cl_client_no = c.cm_client_no AND a.cl_attr = @p_expert)
  AND (ifnull(@p_location, '') = '' OR upper(@p_location) IN (upper(c.cm_msuburb), upper(c.cm_mstate), upper(c.cm_mpost_code)))
ORDER BY c.cm_init_name, c.cm_client_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
