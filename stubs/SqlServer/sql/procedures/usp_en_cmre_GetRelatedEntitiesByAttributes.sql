-- Stand-in for the database procedure: the relationships of a parent whose child has the attribute code
-- p_cl_attr (p_notAttribute 'Y': has it not; an empty code filters nothing), p_excludeNonPeople 'Y' keeping
-- only children whose entity type starts with P (people).
-- @p_cmre_parent varchar
-- @p_cl_attr varchar
-- @p_notAttribute varchar
-- @p_excludeNonPeople varchar
SELECT r.* FROM RelatedEntities r LEFT JOIN Client c ON c.cm_client_no = r.cmre_child
WHERE r.cmre_parent = @p_cmre_parent
  AND (ifnull(@p_cl_attr, '') = ''
    OR EXISTS (SELECT 1 FROM EntityAttributes a WHERE a.cl_client_no = r.cmre_child AND a.cl_attr = @p_cl_attr) = (@p_notAttribute <> 'Y'))
  AND (@p_excludeNonPeople <> 'Y' OR ifnull(c.cm_type, '') LIKE 'P%')
ORDER BY r.cmre_reason, r.cmre_child;
