-- Stand-in for the database procedure: the children of a parent entity for a tree: child id, reason code,
-- child name, reason description (parameter type RE, else the code) and whether the child has children of its
-- own (a bit, so the rows go through a temporary table that declares it).
-- @p_cmre_parent varchar
CREATE TEMP TABLE IF NOT EXISTS cmre_children (EntityId varchar, ReasonCode varchar, EntityName varchar, ReasonDescription varchar, HasChildren bit);
DELETE FROM temp.cmre_children;
INSERT INTO temp.cmre_children
SELECT r.cmre_child, ifnull(r.cmre_reason, ''), ifnull(c.cm_init_name, ''),
  ifnull((SELECT Par_Descript FROM Parameters WHERE Par_Type = 'RE' AND Par_Code = r.cmre_reason), ifnull(r.cmre_reason, '')),
  EXISTS (SELECT 1 FROM RelatedEntities g WHERE g.cmre_parent = r.cmre_child)
FROM RelatedEntities r LEFT JOIN Client c ON c.cm_client_no = r.cmre_child
WHERE r.cmre_parent = @p_cmre_parent;
SELECT * FROM temp.cmre_children ORDER BY ReasonCode, EntityName;
