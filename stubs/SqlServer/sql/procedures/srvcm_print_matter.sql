-- Stand-in for the database procedure: the details of the matters in w_list (numbers, comma separated) to print
-- (FormsDataSet.FormData): the matter search view's row of each.
-- @w_list varchar
SELECT v.* FROM VMatter5 v WHERE dbo.fn_lookup(v.cma_matter, replace(@w_list, ' ', ''), ',') > 0 ORDER BY v.cma_matter;
