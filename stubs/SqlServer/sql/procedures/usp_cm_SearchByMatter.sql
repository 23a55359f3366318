-- Stand-in for the database procedure: entities of a matter: its client and its parties, and with
-- p_related_entities 'Y' the entities related to them as children, with their ids, names, type, phone, e-mail
-- and suburb, by name, at most p_max_records (0: all).
-- @p_cma_matter int
-- @p_related_entities varchar
-- @p_max_records int
SELECT c.cm_client_no, c.cm_file_no, c.cm_init_name, c.cm_sname, c.cm_type, c.cm_bus_phone, c.cm_email_address, c.cm_email_address1, c.cm_msuburb
FROM Client c WHERE c.cm_client_no IN (
  SELECT cma_client FROM Matter WHERE cma_matter = @p_cma_matter
  UNION SELECT cmp_person FROM VMatterParty1 WHERE cmp_matter = @p_cma_matter AND ifnull(cmp_party_ind, 'M') = 'M'
  UNION SELECT r.cmre_child FROM RelatedEntities r WHERE @p_related_entities = 'Y' AND r.cmre_parent IN (
    SELECT cma_client FROM Matter WHERE cma_matter = @p_cma_matter
    UNION SELECT cmp_person FROM VMatterParty1 WHERE cmp_matter = @p_cma_matter AND ifnull(cmp_party_ind, 'M') = 'M'))
ORDER BY c.cm_init_name, c.cm_client_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
