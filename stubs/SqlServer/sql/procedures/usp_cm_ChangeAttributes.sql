-- Stand-in for the database procedure: changes one attribute of an entity that exists: p_action 'Add' gives it the
-- attribute (type and code) unless it has it, 'Delete' takes it away, 'Amend' turns its code p_old_cl_attr_code of
-- that type into p_cl_attr_code.
-- @p_action varchar
-- @p_cl_client_no varchar
-- @p_cl_attr_type varchar
-- @p_cl_attr_code varchar
-- @p_old_cl_attr_code varchar
-- @p_act_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The entity ' || ifnull(@p_cl_client_no, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @p_cl_client_no);
INSERT INTO EntityAttributes (cl_act_date, cl_act_usr, cl_attr, cl_client_no, cl_date, cl_remarks, cl_type)
SELECT @now, @p_act_user, @p_cl_attr_code, @p_cl_client_no, '', '', @p_cl_attr_type
WHERE @p_action = 'Add' AND NOT EXISTS (SELECT 1 FROM EntityAttributes WHERE cl_client_no = @p_cl_client_no AND cl_type = @p_cl_attr_type
  AND cl_attr = @p_cl_attr_code);
DELETE FROM EntityAttributes WHERE @p_action = 'Delete' AND cl_client_no = @p_cl_client_no AND cl_type = @p_cl_attr_type AND cl_attr = @p_cl_attr_code;
UPDATE EntityAttributes SET cl_attr = @p_cl_attr_code, cl_act_date = @now, cl_act_usr = @p_act_user
WHERE @p_action = 'Amend' AND cl_client_no = @p_cl_client_no AND cl_type = @p_cl_attr_type AND cl_attr = @p_old_cl_attr_code;
