-- Stand-in for the database procedure: the address labels of a list of entities (p_list, comma-separated client
-- numbers), in the list's order: mailing name (else the entity's name) and mailing address lines. p_option is sent
-- empty and changes nothing.
-- @p_list varchar
-- @p_option varchar
SELECT c.cm_client_no, coalesce(nullif(c.cm_name, ''), c.cm_init_name) AS label_name, c.cm_mstreet_name1, c.cm_mstreet_name2,
  trim(replace(ifnull(c.cm_msuburb, '') || ' ' || ifnull(c.cm_mstate, '') || ' ' || ifnull(c.cm_mpost_code, ''), '  ', ' ')) AS label_town,
  c.cm_mcountry, c.cm_dx_no, c.cm_dx_town
FROM Client c
WHERE instr(',' || replace(ifnull(@p_list, ''), ' ', '') || ',', ',' || c.cm_client_no || ',') > 0
ORDER BY instr(',' || replace(ifnull(@p_list, ''), ' ', '') || ',', ',' || c.cm_client_no || ',');
