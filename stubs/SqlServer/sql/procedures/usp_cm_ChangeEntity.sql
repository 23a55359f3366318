-- Stand-in for the database procedure: w_action 'amend' gives entity w_old_client_no the new client number
-- w_new_entity (which must be free); 'combine' merges w_old_client_no into the existing entity w_new_entity and
-- deletes it. Either way every reference to the old number (matters, matter and deed parties, deeds,
-- attributes, relationships, file requests, movements, photo) then names the new one.
-- @w_new_entity varchar
-- @w_old_client_no varchar
-- @w_action varchar
-- @w_login_user varchar
SELECT 'The entity ' || ifnull(@w_old_client_no, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @w_old_client_no);
SELECT 'The entity ' || ifnull(@w_new_entity, '') || ' does not exist.' AS "@error"
WHERE @w_action = 'combine' AND NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @w_new_entity);
SELECT 'The entity ' || ifnull(@w_new_entity, '') || ' already exists.' AS "@error"
WHERE @w_action = 'amend' AND EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @w_new_entity);
SELECT 'An entity cannot be combined with itself.' AS "@error" WHERE @w_new_entity = @w_old_client_no;
SELECT 'Unknown action ' || ifnull(@w_action, '') || '.' AS "@error" WHERE ifnull(@w_action, '') NOT IN ('amend', 'combine');
UPDATE Client SET cm_client_no = @w_new_entity, cm_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), cm_act_user = @w_login_user
WHERE @w_action = 'amend' AND cm_client_no = @w_old_client_no;
UPDATE Client SET cm_joint_list = trim(replace(',' || cm_joint_list || ',', ',' || @w_old_client_no || ',', ',' || @w_new_entity || ','), ',')
WHERE instr(',' || ifnull(cm_joint_list, '') || ',', ',' || @w_old_client_no || ',') > 0;
UPDATE Matter SET cma_client = @w_new_entity WHERE cma_client = @w_old_client_no;
UPDATE VMatterParty1 SET cmp_person = @w_new_entity WHERE cmp_person = @w_old_client_no;
UPDATE Deeds SET dr_client = @w_new_entity WHERE dr_client = @w_old_client_no;
UPDATE Deeds SET dr_rel_entity_id = @w_new_entity WHERE dr_rel_entity_id = @w_old_client_no;
UPDATE EntityAttributes SET cl_client_no = @w_new_entity WHERE cl_client_no = @w_old_client_no;
UPDATE RelatedEntities SET cmre_parent = @w_new_entity WHERE cmre_parent = @w_old_client_no;
UPDATE RelatedEntities SET cmre_child = @w_new_entity WHERE cmre_child = @w_old_client_no;
UPDATE File_Requests SET fr_required_by_entity_id = @w_new_entity WHERE fr_required_by_entity_id = @w_old_client_no;
UPDATE Movements SET mv_to_entity_id = @w_new_entity WHERE mv_to_entity_id = @w_old_client_no;
DELETE FROM client_image WHERE ci_client_no = @w_old_client_no AND EXISTS (SELECT 1 FROM client_image WHERE ci_client_no = @w_new_entity);
UPDATE client_image SET ci_client_no = @w_new_entity WHERE ci_client_no = @w_old_client_no;
DELETE FROM Client WHERE @w_action = 'combine' AND cm_client_no = @w_old_client_no;
