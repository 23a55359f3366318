-- Stand-in for the database procedure: the search provider mappings of template p_spm_template (a matter work
-- type; '' for those of every matter), by provider and provider field.
-- @p_spm_template varchar
SELECT * FROM SearchProviderMappings WHERE COALESCE(spm_template, '') = COALESCE(@p_spm_template, '') ORDER BY spm_provider, spm_pro_variable;
