-- Stand-in for the database procedure: one asset purchase.
-- @p_asp_id int
SELECT * FROM Asset_Purchase WHERE asp_id = @p_asp_id;
