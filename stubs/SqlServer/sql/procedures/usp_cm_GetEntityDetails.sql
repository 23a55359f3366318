-- Stand-in for the database procedure: an entity's Client row, then its relationships as parent with each
-- child's name (two result sets: Entity, RelatedEntities); no rows for an unknown entity.
-- @p_cm_client_no varchar
SELECT * FROM Client WHERE cm_client_no = @p_cm_client_no;
SELECT r.*, c.cm_init_name AS child_name FROM RelatedEntities r LEFT JOIN Client c ON c.cm_client_no = r.cmre_child
WHERE r.cmre_parent = @p_cm_client_no ORDER BY r.cmre_reason, r.cmre_child;
