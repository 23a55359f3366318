-- Stand-in for the database procedure: the search provider mapping with id p_spm_id.
-- @p_spm_id int
SELECT * FROM SearchProviderMappings WHERE spm_id = @p_spm_id;
