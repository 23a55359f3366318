-- Stand-in for the database procedure: the entities that look like another, for combining: those sharing a surname
-- (any case) with another entity, with p_match_initials 'Y' also the first initial of the first names, and scoring
-- at least p_strength_of_match where the surname counts 1 and a same type, street and post code 1 each. Each comes
-- with wt_id, the first client number of its set, and an empty wt_action, by set and number, at most p_max_records
-- (0: all). Soundex (p_soundex) is not in the stand-in, so names compare as written.
-- @p_soundex varchar
-- @p_match_initials varchar
-- @p_max_records int
-- @p_strength_of_match int
WITH pairs AS (
  SELECT a.cm_client_no AS one, b.cm_client_no AS other FROM Client a JOIN Client b ON b.cm_client_no <> a.cm_client_no
    AND lower(trim(a.cm_surname1)) = lower(trim(b.cm_surname1)) AND trim(ifnull(a.cm_surname1, '')) <> ''
  WHERE (@p_match_initials <> 'Y' OR upper(substr(trim(ifnull(a.cm_ch_name1, '')), 1, 1)) = upper(substr(trim(ifnull(b.cm_ch_name1, '')), 1, 1)))
    AND 1 + (ifnull(a.cm_type, '') = ifnull(b.cm_type, '')) + (ifnull(a.cm_mstreet_name1, '') = ifnull(b.cm_mstreet_name1, ''))
      + (ifnull(a.cm_mpost_code, '') = ifnull(b.cm_mpost_code, '')) >= ifnull(@p_strength_of_match, 1)
)
SELECT (SELECT min(x) FROM (SELECT p.one AS x UNION SELECT q.other FROM pairs q WHERE q.one = p.one)) AS wt_id, c.cm_client_no,
  c.cm_ID AS cm_id, c.cm_act_date, '' AS wt_action, c.cm_init_name, c.cm_surname1, c.cm_ch_name1, c.cm_type, c.cm_mstreet_name1, c.cm_mpost_code
FROM (SELECT DISTINCT one FROM pairs) p JOIN Client c ON c.cm_client_no = p.one
ORDER BY 1, c.cm_client_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
