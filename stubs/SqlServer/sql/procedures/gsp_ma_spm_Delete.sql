-- Stand-in for the database procedure: deletes one search provider mapping if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_spm_act_date datetime
-- @p_spm_act_user varchar
-- @p_spm_id int
SELECT 'The search provider mapping was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM SearchProviderMappings WHERE spm_id = @p_spm_id AND spm_act_date = @p_spm_act_date);
DELETE FROM SearchProviderMappings WHERE spm_id = @p_spm_id;
