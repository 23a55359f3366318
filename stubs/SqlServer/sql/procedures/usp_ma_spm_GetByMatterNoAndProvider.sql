-- Stand-in for the database procedure: the mappings of provider p_spm_provider that apply to matter p_matter_no,
-- each template variable (spm_variable) with the provider field it fills (spm_pro_variable) and the matter's
-- work type (cma_work_typ), by provider field.
-- The mappings that apply to a matter: those of its work type (spm_template), and those of every matter
-- (empty template) for provider fields its work type maps no variable to.
-- @p_matter_no int
-- @p_spm_provider varchar
SELECT spm.*, cma_work_typ FROM Matter JOIN SearchProviderMappings spm ON spm_provider = @p_spm_provider
  AND (spm_template = cma_work_typ OR (COALESCE(spm_template, '') = '' AND NOT EXISTS (SELECT 1 FROM SearchProviderMappings o
       WHERE o.spm_provider = spm.spm_provider AND o.spm_pro_variable = spm.spm_pro_variable AND o.spm_template = cma_work_typ)))
WHERE cma_matter = @p_matter_no ORDER BY spm_pro_variable;
