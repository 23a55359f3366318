-- Stand-in for the database procedure: an entity's addresses, one row each that is not empty: type_no 1 site
-- (street), 2 mailing, 3 registered, and the address as lines (street lines, suburb state post code, country).
-- p_use_mailing_as_default puts the mailing address first.
-- @p_cm_client_no varchar
-- @p_use_mailing_as_default bit
SELECT type_no, address FROM (
  SELECT type_no, trim(replace(replace(replace(trim(ifnull(s1, '')) || char(10) || trim(ifnull(s2, '')) || char(10)
      || trim(replace(ifnull(sub, '') || ' ' || ifnull(st, '') || ' ' || ifnull(pc, ''), '  ', ' ')) || char(10) || trim(ifnull(co, '')),
    char(10) || char(10), char(10)), char(10) || char(10), char(10)), '  ', ' '), char(10) || ' ') AS address
  FROM (
    SELECT 1 AS type_no, cm_sstreet_name1 AS s1, cm_sstreet_name2 AS s2, cm_ssuburb AS sub, cm_sstate AS st, cm_spost_code AS pc, cm_scountry AS co FROM Client WHERE cm_client_no = @p_cm_client_no
    UNION ALL SELECT 2, cm_mstreet_name1, cm_mstreet_name2, cm_msuburb, cm_mstate, cm_mpost_code, cm_mcountry FROM Client WHERE cm_client_no = @p_cm_client_no
    UNION ALL SELECT 3, cm_rstreet_name1, cm_rstreet_name2, cm_rsuburb, cm_rstate, cm_rpost_code, cm_rcountry FROM Client WHERE cm_client_no = @p_cm_client_no))
WHERE address <> ''
ORDER BY CASE WHEN @p_use_mailing_as_default AND type_no = 2 THEN 0 ELSE type_no END;
