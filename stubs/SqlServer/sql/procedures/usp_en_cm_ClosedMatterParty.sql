-- Stand-in for the database procedure: the entities that are parties only to closed matters (cma_status C) and
-- otherwise unused (no matter of their own, deed, relationship, request or movement), for deleting with their
-- party rows, by number, at most p_max_records (0: all).
-- @p_max_records int
SELECT c.cm_client_no AS wt_id, c.cm_client_no, c.cm_ID AS cm_id, c.cm_act_date, '' AS wt_action, c.cm_init_name, c.cm_type
FROM Client c
WHERE EXISTS (SELECT 1 FROM VMatterParty1 p WHERE p.cmp_person = c.cm_client_no)
  AND NOT EXISTS (SELECT 1 FROM VMatterParty1 p LEFT JOIN Matter m ON m.cma_matter = p.cmp_matter
    WHERE p.cmp_person = c.cm_client_no AND (ifnull(p.cmp_party_ind, 'M') <> 'M' OR ifnull(m.cma_status, '') <> 'C'))
  AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_client = c.cm_client_no)
  AND NOT EXISTS (SELECT 1 FROM Deeds WHERE dr_client = c.cm_client_no OR dr_rel_entity_id = c.cm_client_no)
  AND NOT EXISTS (SELECT 1 FROM RelatedEntities WHERE cmre_parent = c.cm_client_no OR cmre_child = c.cm_client_no)
  AND NOT EXISTS (SELECT 1 FROM File_Requests WHERE fr_required_by_entity_id = c.cm_client_no)
  AND NOT EXISTS (SELECT 1 FROM Movements WHERE mv_to_entity_id = c.cm_client_no)
ORDER BY c.cm_client_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
