-- Stand-in for the database procedure: one case attribute.
-- @p_lcaf_id int
SELECT * FROM ls_CaseAttributes WHERE lcaf_id = @p_lcaf_id;
