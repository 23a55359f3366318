-- Stand-in for the database procedure: saves one search provider mapping. 'Add' inserts it; 'Modify' updates
-- mapping p_spm_id if its action date is still the one read (error 50000 if not). Both set the action date to now.
-- @p_action varchar
-- @p_spm_id int
-- @p_spm_template varchar
-- @p_spm_variable varchar
-- @p_spm_pro_variable varchar
-- @p_spm_act_user varchar
-- @p_spm_act_date datetime
-- @p_spm_provider varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The search provider mapping was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM SearchProviderMappings WHERE spm_id = @p_spm_id AND spm_act_date = @p_spm_act_date);
INSERT INTO SearchProviderMappings (spm_template, spm_variable, spm_pro_variable, spm_provider, spm_act_date, spm_act_user)
SELECT @p_spm_template, @p_spm_variable, @p_spm_pro_variable, @p_spm_provider, @now, @p_spm_act_user WHERE @p_action = 'Add';
UPDATE SearchProviderMappings SET spm_template = @p_spm_template, spm_variable = @p_spm_variable, spm_pro_variable = @p_spm_pro_variable,
  spm_provider = @p_spm_provider, spm_act_date = @now, spm_act_user = @p_spm_act_user
WHERE @p_action = 'Modify' AND spm_id = @p_spm_id;
