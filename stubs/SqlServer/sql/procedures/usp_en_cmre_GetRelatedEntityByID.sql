-- Stand-in for the database procedure: one relationship by its id (no row for an unknown id).
-- @p_cmre_id int
SELECT * FROM RelatedEntities WHERE cmre_id = @p_cmre_id;
