-- Stand-in for the database procedure: deletes one entity (by cm_ID) if its action date is still the one read
-- (error 50000 if not), with its attributes, relationships and photo.
-- @p_action varchar
-- @p_cm_act_date datetime
-- @p_cm_act_user varchar
-- @p_cm_id int
SELECT 'The entity was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client WHERE cm_ID = @p_cm_id AND cm_act_date = @p_cm_act_date);
SELECT cm_client_no AS "@client" FROM Client WHERE cm_ID = @p_cm_id;
DELETE FROM EntityAttributes WHERE cl_client_no = @client;
DELETE FROM RelatedEntities WHERE cmre_parent = @client OR cmre_child = @client;
DELETE FROM client_image WHERE ci_client_no = @client;
DELETE FROM Client WHERE cm_ID = @p_cm_id;
