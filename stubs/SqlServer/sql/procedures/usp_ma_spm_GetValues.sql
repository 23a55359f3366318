-- Stand-in for the database procedure: the mappings of every provider that apply to file p_file_no for user
-- p_user (a matter, file indicator M; none for other files), by provider and provider field, with the matter's
-- work type.
-- The mappings that apply to a matter: those of its work type (spm_template), and those of every matter
-- (empty template) for provider fields its work type maps no variable to.
-- @p_user varchar
-- @p_file_ind varchar
-- @p_file_no int
SELECT spm.*, cma_work_typ FROM Matter JOIN SearchProviderMappings spm
  ON (spm_template = cma_work_typ OR (COALESCE(spm_template, '') = '' AND NOT EXISTS (SELECT 1 FROM SearchProviderMappings o
       WHERE o.spm_provider = spm.spm_provider AND o.spm_pro_variable = spm.spm_pro_variable AND o.spm_template = cma_work_typ)))
WHERE @p_file_ind = 'M' AND cma_matter = @p_file_no ORDER BY spm_provider, spm_pro_variable;
