-- Stand-in for the database procedure: the salutations of entity p_entity of type p_type (F formal, P personal,
-- I impersonal; empty: all three), one row each: the entity's own (cm_salutatn, cm_salutatn1, cm_salutatn2), else
-- "Dear" and its title and surname (formal) or first name (personal) for a person, "Dear Sir/Madam" otherwise.
-- @p_type varchar
-- @p_entity varchar
SELECT cm_client_no, s.type AS salutation_type,
  CASE WHEN ifnull(s.own, '') <> '' THEN s.own
    WHEN cm_type = 'P' AND s.type = 'F' AND ifnull(cm_surname1, '') <> '' THEN 'Dear ' || ltrim(ifnull(cm_title1, '') || ' ' || cm_surname1)
    WHEN cm_type = 'P' AND s.type = 'P' AND ifnull(cm_ch_name1, '') <> '' THEN 'Dear ' || cm_ch_name1
    ELSE 'Dear Sir/Madam' END AS salutation
FROM (SELECT c.*, 'F' AS type, c.cm_salutatn AS own, 1 AS seq FROM Client c
  UNION ALL SELECT c.*, 'P', c.cm_salutatn1, 2 FROM Client c
  UNION ALL SELECT c.*, 'I', c.cm_salutatn2, 3 FROM Client c) s
WHERE cm_client_no = @p_entity AND (ifnull(@p_type, '') = '' OR upper(@p_type) = s.type)
ORDER BY s.seq;
