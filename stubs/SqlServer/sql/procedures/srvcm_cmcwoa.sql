-- Stand-in for the database procedure: entities that have none of a list of attribute codes (w_attr_list,
-- comma-separated), with their ids, names, type, phone, e-mail and suburb, by name, at most w_max_records (0: all).
-- @w_attr_list varchar
-- @w_max_records int
SELECT c.cm_client_no, c.cm_file_no, c.cm_init_name, c.cm_sname, c.cm_type, c.cm_bus_phone, c.cm_email_address, c.cm_email_address1, c.cm_msuburb
FROM Client c
WHERE NOT EXISTS (SELECT 1 FROM EntityAttributes a WHERE a.cl_client_no = c.cm_client_no
  AND instr(',' || replace(ifnull(@w_attr_list, ''), ' ', '') || ',', ',' || a.cl_attr || ',') > 0)
ORDER BY c.cm_init_name, c.cm_client_no
LIMIT CASE WHEN @w_max_records > 0 THEN @w_max_records ELSE -1 END;
