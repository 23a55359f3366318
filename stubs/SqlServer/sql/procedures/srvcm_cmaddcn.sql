-- Stand-in for the database procedure: the addressees for a list of entities (w_list, comma-separated): each
-- entity itself and its children related by one of the reasons in w_op_list (empty: none), with name and
-- mailing address; w_excl_company 'Y' keeps people only (entity type P...), w_excl_plural 'Y' drops entity
-- types marked plural (parameter ET, par_details_1 'Y'), w_attr_type/w_attr_code keep those with that
-- attribute (w_not 'Not': without it; empty code: no filter).
-- @w_list varchar
-- @w_op_list varchar
-- @w_excl_company varchar
-- @w_excl_plural varchar
-- @w_not varchar
-- @w_attr_type varchar
-- @w_attr_code varchar
WITH RECURSIVE ids(id, rest) AS (
  SELECT '', @w_list || ','
  UNION ALL SELECT substr(rest, 1, instr(rest, ',') - 1), substr(rest, instr(rest, ',') + 1) FROM ids WHERE rest <> ''
), parents AS (SELECT id FROM ids WHERE id <> ''),
addressees AS (
  SELECT id AS entity, id AS via, '' AS reason FROM parents
  UNION SELECT r.cmre_child, r.cmre_parent, r.cmre_reason FROM RelatedEntities r JOIN parents p ON p.id = r.cmre_parent
  WHERE instr(',' || ifnull(@w_op_list, '') || ',', ',' || r.cmre_reason || ',') > 0
)
SELECT a.entity AS cm_client_no, a.via AS related_to, a.reason AS cmre_reason, c.cm_init_name, c.cm_name, c.cm_salutatn,
  c.cm_mstreet_name1, c.cm_mstreet_name2, c.cm_msuburb, c.cm_mstate, c.cm_mpost_code, c.cm_mcountry, c.cm_email_address
FROM addressees a JOIN Client c ON c.cm_client_no = a.entity
WHERE (@w_excl_company <> 'Y' OR ifnull(c.cm_type, '') LIKE 'P%')
  AND (@w_excl_plural <> 'Y' OR NOT EXISTS (SELECT 1 FROM Parameters WHERE Par_Type = 'ET' AND Par_Code = c.cm_type AND par_details_1 = 'Y'))
  AND (ifnull(@w_attr_code, '') = ''
    OR EXISTS (SELECT 1 FROM EntityAttributes t WHERE t.cl_client_no = a.entity AND t.cl_attr = @w_attr_code
      AND (ifnull(@w_attr_type, '') = '' OR t.cl_type = @w_attr_type)) = (ifnull(@w_not, '') <> 'Not'))
ORDER BY a.via, a.entity;
