-- Stand-in for the database procedure: saves one mapping of a matter to a client web resource. 'Add' inserts
-- it (error 50000 for an unknown resource or matter; a second mapping of the pair fails as a duplicate key);
-- 'Modify' updates mapping p_cwam_id if its action date is still the one read (error 50000 if not). Both set the
-- action date to now.
-- @p_action varchar
-- @p_cwam_act_date datetime
-- @p_cwam_act_user varchar
-- @p_cwam_id int
-- @p_cwam_matter int
-- @p_cwam_res_no varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Resource ' || @p_cwam_res_no || ' or matter ' || @p_cwam_matter || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @p_cwam_res_no) OR NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @p_cwam_matter);
SELECT 'The matter mapping was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Resource_CWA_Matters WHERE cwam_id = @p_cwam_id AND cwam_act_date = @p_cwam_act_date);
INSERT INTO Resource_CWA_Matters (cwam_res_no, cwam_matter, cwam_act_date, cwam_act_user)
SELECT @p_cwam_res_no, @p_cwam_matter, @now, @p_cwam_act_user WHERE @p_action = 'Add';
UPDATE Resource_CWA_Matters SET cwam_res_no = @p_cwam_res_no, cwam_matter = @p_cwam_matter, cwam_act_date = @now, cwam_act_user = @p_cwam_act_user
WHERE @p_action = 'Modify' AND cwam_id = @p_cwam_id;
