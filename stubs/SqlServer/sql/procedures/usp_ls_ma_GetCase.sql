-- Stand-in for the database procedure: one case (litigation matter).
-- @p_cma_matter int
SELECT * FROM ls_MatterCases WHERE lcma_matter = @p_cma_matter;
