-- Stand-in for the database procedure: entities holding every word of p_search1 in the field p_action names
-- (name: the names and alias, address: the addresses; any other value: names, addresses, e-mails and phones);
-- the soundex, previous-changes and distinct-id options change nothing here, with their ids, names, type, phone,
-- e-mail and suburb, by name, at most p_max_records (0: all).
-- @p_action varchar
-- @p_max_records int
-- @p_search1 varchar
-- @p_use_soundex varchar
-- @p_include_previous_changes varchar
-- @p_get_distinct_client_ids bit
SELECT c.cm_client_no, c.cm_file_no, c.cm_init_name, c.cm_sname, c.cm_type, c.cm_bus_phone, c.cm_email_address, c.cm_email_address1, c.cm_msuburb
FROM Client c WHERE CASE lower(ifnull(@p_action, ''))
  WHEN 'name' THEN dbo.fn_rm_has_words(ifnull(c.cm_init_name, '') || ' ' || ifnull(c.cm_name, '') || ' ' || ifnull(c.cm_sname, '') || ' ' || ifnull(c.cm_alias, ''), @p_search1)
  WHEN 'address' THEN dbo.fn_rm_has_words(ifnull(c.cm_mstreet_name1, '') || ' ' || ifnull(c.cm_mstreet_name2, '') || ' ' || ifnull(c.cm_msuburb, '') || ' ' || ifnull(c.cm_sstreet_name1, '') || ' ' || ifnull(c.cm_ssuburb, ''), @p_search1)
  ELSE dbo.fn_rm_has_words(ifnull(c.cm_init_name, '') || ' ' || ifnull(c.cm_name, '') || ' ' || ifnull(c.cm_alias, '') || ' ' || ifnull(c.cm_mstreet_name1, '') || ' ' || ifnull(c.cm_msuburb, '') || ' ' || ifnull(c.cm_email_address, '') || ' ' || ifnull(c.cm_bus_phone, ''), @p_search1) END
ORDER BY c.cm_init_name, c.cm_client_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
