-- Stand-in for the database procedure: stores an entity's photo (replacing the one it had) and returns its
-- image id in p_ci_id; the entity must exist.
-- @p_client_no varchar
-- @p_user varchar
-- @p_image varbinary
-- @p_ci_id int OUTPUT
SELECT 'The entity ' || ifnull(@p_client_no, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client WHERE cm_client_no = @p_client_no);
INSERT INTO client_image (ci_client_no) SELECT @p_client_no WHERE NOT EXISTS (SELECT 1 FROM client_image WHERE ci_client_no = @p_client_no);
UPDATE client_image SET ci_image = @p_image, ci_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), ci_act_user = @p_user
WHERE ci_client_no = @p_client_no;
SELECT ci_id AS "@p_ci_id" FROM client_image WHERE ci_client_no = @p_client_no;
