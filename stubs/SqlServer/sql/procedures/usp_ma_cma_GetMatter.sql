-- Stand-in for the database procedure: one matter (MatterDataSet.Matters); no row for an unknown matter.
-- @p_cma_matter int
SELECT * FROM Matter WHERE cma_matter = @p_cma_matter;
