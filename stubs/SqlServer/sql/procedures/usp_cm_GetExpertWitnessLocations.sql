-- Stand-in for the database procedure: where the expert witnesses of a kind (entities with the attribute p_expert)
-- are: each location of the kind p_location_type (S their mailing state, P post code, any other suburb), with the
-- number of experts there, by location.
-- @p_expert varchar
-- @p_location_type varchar
SELECT location, count(*) AS experts
FROM (SELECT CASE upper(ifnull(@p_location_type, '')) WHEN 'S' THEN c.cm_mstate WHEN 'P' THEN c.cm_mpost_code ELSE c.cm_msuburb END AS location
  FROM Client c WHERE EXISTS (SELECT 1 FROM EntityAttributes a WHERE a.cl_client_no = c.cm_client_no AND a.cl_attr = @p_expert))
WHERE ifnull(location, '') <> '' GROUP BY location ORDER BY location;
