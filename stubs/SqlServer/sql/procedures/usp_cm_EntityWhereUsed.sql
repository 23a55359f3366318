-- Stand-in for the database procedure: where an entity is used, as one comma-separated list (empty when nowhere):
-- p_option 'E' the entity's own business (matters it is client of, matter and deed parties, deeds, file requests,
-- file movements), 'A' also the other entities that refer to it (relationships, joint lists).
-- @p_cm_client_no varchar
-- @p_option varchar
SELECT ifnull(group_concat(place, ','), '') FROM (
  SELECT 'Matters' AS place WHERE EXISTS (SELECT 1 FROM Matter WHERE cma_client = @p_cm_client_no)
  UNION ALL SELECT 'Matter parties' WHERE EXISTS (SELECT 1 FROM VMatterParty1 WHERE cmp_person = @p_cm_client_no)
  UNION ALL SELECT 'Deeds' WHERE EXISTS (SELECT 1 FROM Deeds WHERE dr_client = @p_cm_client_no OR dr_rel_entity_id = @p_cm_client_no)
  UNION ALL SELECT 'File requests' WHERE EXISTS (SELECT 1 FROM File_Requests WHERE fr_required_by_entity_id = @p_cm_client_no)
  UNION ALL SELECT 'Movements' WHERE EXISTS (SELECT 1 FROM Movements WHERE mv_to_entity_id = @p_cm_client_no)
  UNION ALL SELECT 'Related entities' WHERE @p_option = 'A'
    AND EXISTS (SELECT 1 FROM RelatedEntities WHERE cmre_parent = @p_cm_client_no OR cmre_child = @p_cm_client_no)
  UNION ALL SELECT 'Joint entities' WHERE @p_option = 'A'
    AND EXISTS (SELECT 1 FROM Client WHERE instr(',' || ifnull(cm_joint_list, '') || ',', ',' || @p_cm_client_no || ',') > 0)
);
