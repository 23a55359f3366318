-- Stand-in for the database procedure: one asset sale.
-- @p_ass_id int
SELECT * FROM Asset_Sale WHERE ass_id = @p_ass_id;
