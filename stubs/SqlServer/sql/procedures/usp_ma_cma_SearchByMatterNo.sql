-- Stand-in for the database procedure: one matter by number from the matter search view (VMatter5).
-- @p_cma_matter int
SELECT * FROM VMatter5 WHERE cma_matter = @p_cma_matter;
