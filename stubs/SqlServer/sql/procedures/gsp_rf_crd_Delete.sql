-- Stand-in for the database procedure: deletes one client credential, with its mappings and usage log, if its
-- action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_crd_act_date datetime
-- @p_crd_act_user varchar
-- @p_crd_id int
SELECT 'The credential was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ClientInfo_Credentials WHERE crd_id = @p_crd_id AND crd_act_date = @p_crd_act_date);
DELETE FROM ClientInfo_Credentials_Mapping WHERE map_crd_id = @p_crd_id;
DELETE FROM ClientInfo_Credentials_Usage WHERE crdu_crd_id = @p_crd_id;
DELETE FROM ClientInfo_Credentials WHERE crd_id = @p_crd_id;
