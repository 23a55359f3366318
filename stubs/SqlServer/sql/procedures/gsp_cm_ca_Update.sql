-- Stand-in for the database procedure: saves one client access record. 'Add' inserts it for entity
-- p_ca_entity_no (error 50000 for an unknown entity); 'Modify' updates record p_ca_id if its action date is still
-- the one read (error 50000 if not). Both set the action date to now.
-- @p_action varchar
-- @p_ca_act_date datetime
-- @p_ca_act_user varchar
-- @p_ca_entity_no varchar
-- @p_ca_filter_entity_no varchar
-- @p_ca_filter_type varchar
-- @p_ca_id int
-- @p_ca_remarks varchar
-- @p_ca_work_type_list varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Entity ' || @p_ca_entity_no || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @p_ca_entity_no);
SELECT 'The client access record was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Client_Access WHERE ca_id = @p_ca_id AND ca_act_date = @p_ca_act_date);
INSERT INTO Client_Access (ca_entity_no, ca_filter_type, ca_filter_entity_no, ca_work_type_list, ca_remarks, ca_act_date, ca_act_user)
SELECT @p_ca_entity_no, @p_ca_filter_type, @p_ca_filter_entity_no, @p_ca_work_type_list, @p_ca_remarks, @now, @p_ca_act_user WHERE @p_action = 'Add';
UPDATE Client_Access SET ca_entity_no = @p_ca_entity_no, ca_filter_type = @p_ca_filter_type, ca_filter_entity_no = @p_ca_filter_entity_no,
  ca_work_type_list = @p_ca_work_type_list, ca_remarks = @p_ca_remarks, ca_act_date = @now, ca_act_user = @p_ca_act_user
WHERE @p_action = 'Modify' AND ca_id = @p_ca_id;
