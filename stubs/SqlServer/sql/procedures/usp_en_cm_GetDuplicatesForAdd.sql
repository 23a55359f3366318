-- Stand-in for the database procedure: the entities a new (or changed) one may duplicate: same surname (any case),
-- other than p_existing_entity_id (its cm_ID), scoring at least p_strength_of_match where the surname counts 1 and a
-- same first initial, type, street and post code 1 each, the best first, at most p_max_records (0: all).
-- @p_max_records int
-- @p_strength_of_match int
-- @p_surname varchar
-- @p_firstname varchar
-- @p_type varchar
-- @p_streetName1 varchar
-- @p_postcode varchar
-- @p_existing_entity_id int
SELECT c.cm_client_no AS wt_id, c.cm_client_no, c.cm_ID AS cm_id, c.cm_act_date, '' AS wt_action, c.cm_init_name, c.cm_type,
  c.cm_mstreet_name1, c.cm_mpost_code, score
FROM (SELECT c.*, 1 + (upper(substr(trim(ifnull(c.cm_ch_name1, '')), 1, 1)) = upper(substr(trim(ifnull(@p_firstname, '')), 1, 1)))
    + (ifnull(c.cm_type, '') = ifnull(@p_type, '')) + (lower(ifnull(c.cm_mstreet_name1, '')) = lower(ifnull(@p_streetName1, '')))
    + (ifnull(c.cm_mpost_code, '') = ifnull(@p_postcode, '')) AS score
  FROM Client c WHERE lower(trim(c.cm_surname1)) = lower(trim(@p_surname)) AND ifnull(c.cm_ID, 0) <> ifnull(@p_existing_entity_id, 0)) c
WHERE score >= ifnull(@p_strength_of_match, 1)
ORDER BY score DESC, c.cm_client_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
