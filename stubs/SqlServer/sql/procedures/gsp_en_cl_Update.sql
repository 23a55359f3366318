-- Stand-in for the database procedure: saves one entity attribute. p_action 'Add' inserts it, 'Modify'
-- updates it if its action date is still the one read (error 50000 if not); both stamp a new action date.
-- The entity must exist.
-- @p_action varchar
-- @p_cl_act_date datetime
-- @p_cl_act_usr varchar
-- @p_cl_attr varchar
-- @p_cl_client_no varchar
-- @p_cl_date varchar
-- @p_cl_id int
-- @p_cl_remarks varchar
-- @p_cl_type varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The entity ' || ifnull(@p_cl_client_no, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @p_cl_client_no);
SELECT 'The attribute was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM EntityAttributes WHERE cl_id = @p_cl_id AND cl_act_date = @p_cl_act_date);
INSERT INTO EntityAttributes (cl_act_date, cl_act_usr, cl_attr, cl_client_no, cl_date, cl_remarks, cl_type)
SELECT @now, @p_cl_act_usr, @p_cl_attr, @p_cl_client_no, @p_cl_date, @p_cl_remarks, @p_cl_type
WHERE @p_action = 'Add';
UPDATE EntityAttributes SET cl_act_date = @now, cl_act_usr = @p_cl_act_usr, cl_attr = @p_cl_attr,
  cl_client_no = @p_cl_client_no, cl_date = @p_cl_date, cl_remarks = @p_cl_remarks, cl_type = @p_cl_type
WHERE @p_action = 'Modify' AND cl_id = @p_cl_id;
