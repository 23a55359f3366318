-- Stand-in for the database procedure: the relationships of a parent entity.
-- @p_cmre_parent varchar
SELECT * FROM RelatedEntities WHERE cmre_parent = @p_cmre_parent ORDER BY cmre_reason, cmre_child;
