-- Stand-in for the database procedure: entities for marketing, by the searches switched on ('Y'), all of which
-- must hold: p_search_attr - attribute 1 and, where given, attributes 2 to 5 (each "has the attribute code
-- p_attrN", negated when p_notN is 'Y', joined to what comes before by OR when p_conditionN is OR or 1, else by
-- AND, left to right); p_search_fees - fees billed (moi_amounts_1 of the bills of the matters of which it is the
-- client) in last year's period or this year's; p_search_work_types - a matter of work type p_work_type1, 2 or 3
-- opened since p_since_work_type; p_search_work_units - work recorded on its matters by work unit p_work_unit1,
-- 2 or 3 since p_since_work_unit; p_search_entity_name - a short name from p_entity_name_from to
-- p_entity_name_to (the start of the name up to that length); p_search_entity_relationship - a party to a
-- relationship of reason p_entity_relationship_code. With their ids, names, type, phone, e-mail, suburb and fees
-- of both periods, by name, at most p_max_records (0: all).
-- @p_search_attr varchar
-- @p_not1 varchar
-- @p_attr1 varchar
-- @p_condition2 varchar
-- @p_not2 varchar
-- @p_attr2 varchar
-- @p_condition3 varchar
-- @p_not3 varchar
-- @p_attr3 varchar
-- @p_condition4 varchar
-- @p_not4 varchar
-- @p_attr4 varchar
-- @p_condition5 varchar
-- @p_not5 varchar
-- @p_attr5 varchar
-- @p_search_fees varchar
-- @p_last_year_from datetime
-- @p_last_year_to datetime
-- @p_this_year_from datetime
-- @p_this_year_to datetime
-- @p_search_work_types varchar
-- @p_since_work_type datetime
-- @p_work_type1 varchar
-- @p_work_type2 varchar
-- @p_work_type3 varchar
-- @p_search_work_units varchar
-- @p_since_work_unit datetime
-- @p_work_unit1 varchar
-- @p_work_unit2 varchar
-- @p_work_unit3 varchar
-- @p_search_entity_name varchar
-- @p_entity_name_from varchar
-- @p_entity_name_to varchar
-- @p_search_entity_relationship varchar
-- @p_entity_relationship_code varchar
-- @p_max_records int
SELECT c.cm_client_no, c.cm_file_no, c.cm_init_name, c.cm_sname, c.cm_type, c.cm_bus_phone, c.cm_email_address, c.cm_email_address1,
  c.cm_msuburb, f.fees_last_year, f.fees_this_year
FROM Client c
JOIN (SELECT id, CASE WHEN ifnull(@p_attr5, '') = '' THEN r4 WHEN upper(@p_condition5) IN ('OR', '1') THEN r4 OR c5 ELSE r4 AND c5 END AS r5
  FROM (SELECT id, c5, CASE WHEN ifnull(@p_attr4, '') = '' THEN r3 WHEN upper(@p_condition4) IN ('OR', '1') THEN r3 OR c4 ELSE r3 AND c4 END AS r4
    FROM (SELECT id, c4, c5, CASE WHEN ifnull(@p_attr3, '') = '' THEN r2 WHEN upper(@p_condition3) IN ('OR', '1') THEN r2 OR c3 ELSE r2 AND c3 END AS r3
      FROM (SELECT id, c3, c4, c5, CASE WHEN ifnull(@p_attr2, '') = '' THEN c1 WHEN upper(@p_condition2) IN ('OR', '1') THEN c1 OR c2 ELSE c1 AND c2 END AS r2
        FROM (SELECT cm_client_no AS id,
            EXISTS (SELECT 1 FROM EntityAttributes WHERE cl_client_no = cm_client_no AND cl_attr = @p_attr1) <> (ifnull(@p_not1, '') = 'Y') AS c1,
            EXISTS (SELECT 1 FROM EntityAttributes WHERE cl_client_no = cm_client_no AND cl_attr = @p_attr2) <> (ifnull(@p_not2, '') = 'Y') AS c2,
            EXISTS (SELECT 1 FROM EntityAttributes WHERE cl_client_no = cm_client_no AND cl_attr = @p_attr3) <> (ifnull(@p_not3, '') = 'Y') AS c3,
            EXISTS (SELECT 1 FROM EntityAttributes WHERE cl_client_no = cm_client_no AND cl_attr = @p_attr4) <> (ifnull(@p_not4, '') = 'Y') AS c4,
            EXISTS (SELECT 1 FROM EntityAttributes WHERE cl_client_no = cm_client_no AND cl_attr = @p_attr5) <> (ifnull(@p_not5, '') = 'Y') AS c5
          FROM Client))))) a ON a.id = c.cm_client_no
JOIN (SELECT cm_client_no AS id,
    (SELECT ifnull(sum(o.moi_amounts_1), 0) FROM OpenItem o JOIN Matter m ON m.cma_matter = o.moi_matter
     WHERE m.cma_client = cm_client_no AND o.moi_date >= @p_last_year_from AND o.moi_date <= @p_last_year_to) AS fees_last_year,
    (SELECT ifnull(sum(o.moi_amounts_1), 0) FROM OpenItem o JOIN Matter m ON m.cma_matter = o.moi_matter
     WHERE m.cma_client = cm_client_no AND o.moi_date >= @p_this_year_from AND o.moi_date <= @p_this_year_to) AS fees_this_year
  FROM Client) f ON f.id = c.cm_client_no
WHERE (ifnull(@p_search_attr, '') <> 'Y' OR a.r5)
  AND (ifnull(@p_search_fees, '') <> 'Y' OR f.fees_last_year <> 0 OR f.fees_this_year <> 0)
  AND (ifnull(@p_search_work_types, '') <> 'Y' OR EXISTS (SELECT 1 FROM Matter WHERE cma_client = c.cm_client_no
    AND cma_work_typ IN (@p_work_type1, @p_work_type2, @p_work_type3) AND (@p_since_work_type IS NULL OR cma_date_op >= @p_since_work_type)))
  AND (ifnull(@p_search_work_units, '') <> 'Y' OR EXISTS (SELECT 1 FROM Matter JOIN Cost_History ON mc_matter = cma_matter
    WHERE cma_client = c.cm_client_no AND mc_work_unit IN (@p_work_unit1, @p_work_unit2, @p_work_unit3)
      AND (@p_since_work_unit IS NULL OR mc_date >= @p_since_work_unit)))
  AND (ifnull(@p_search_entity_name, '') <> 'Y' OR (upper(c.cm_sname) >= upper(ifnull(@p_entity_name_from, ''))
    AND upper(substr(c.cm_sname, 1, length(@p_entity_name_to))) <= upper(@p_entity_name_to)))
  AND (ifnull(@p_search_entity_relationship, '') <> 'Y' OR EXISTS (SELECT 1 FROM RelatedEntities
    WHERE cmre_reason = @p_entity_relationship_code AND c.cm_client_no IN (cmre_parent, cmre_child)))
ORDER BY c.cm_init_name, c.cm_client_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
