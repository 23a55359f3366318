-- Stand-in for the database procedure: the relationships of a parent entity for one reason.
-- @p_cmre_parent varchar
-- @p_cmre_reason varchar
SELECT * FROM RelatedEntities WHERE cmre_parent = @p_cmre_parent AND cmre_reason = @p_cmre_reason ORDER BY cmre_child;
