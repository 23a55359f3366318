-- Stand-in for the database procedure: a matter's folios to which party p_pa_id gave a discovery number
-- (ls_TheirDiscovery) starting with p_td_discovery_no, by that number; those of no security level, a level among
-- p_sec_levels, or the private level '$' of folios p_act_user entered; p_max_records 0 gives all.
-- @p_lfo_matter int
-- @p_td_discovery_no varchar
-- @p_pa_id int
-- @p_act_user varchar
-- @p_sec_levels varchar
-- @p_max_records int
SELECT f.* FROM ls_Folios f
JOIN (SELECT td_folio_no, min(td_discovery_no) AS td_discovery_no FROM ls_TheirDiscovery
      WHERE td_matter_no = @p_lfo_matter AND td_party_id = @p_pa_id AND td_discovery_no LIKE ifnull(@p_td_discovery_no, '') || '%'
      GROUP BY td_folio_no) t ON t.td_folio_no = f.folio_no
WHERE f.lfo_matter = @p_lfo_matter
  AND (ifnull(f.lfo_sec_level, '') = '' OR instr(',' || ifnull(@p_sec_levels, '') || ',', ',' || f.lfo_sec_level || ',') > 0
    OR (f.lfo_sec_level = '$' AND upper(f.lfo_ins_user) = upper(@p_act_user)))
ORDER BY t.td_discovery_no, f.folio_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
