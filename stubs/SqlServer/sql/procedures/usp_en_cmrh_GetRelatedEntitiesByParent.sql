-- Stand-in for the database procedure: the earlier (deleted) relationships of a parent entity, latest first.
-- @p_cmrh_parent varchar
SELECT h.*, c.cm_init_name AS child_name FROM RelatedEntitiesHistory h LEFT JOIN Client c ON c.cm_client_no = h.cmrh_child
WHERE h.cmrh_parent = @p_cmrh_parent ORDER BY h.cmrh_date_to DESC, h.cmrh_id DESC;
