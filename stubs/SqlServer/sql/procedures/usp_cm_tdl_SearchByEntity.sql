-- Stand-in for the database procedure: the bring-ups of entity p_client_no and of its matters, actioned
-- ones too when p_show_actioned is 'Y'; p_max_records 0 gives all.
-- Bring-ups of a matter whose security level is not among p_sec_class (comma-separated) are left out, except a
-- '$' matter whose principal is p_sec_user.
-- @p_client_no varchar
-- @p_show_actioned varchar
-- @p_max_records int
-- @p_sec_class varchar
-- @p_sec_user varchar
SELECT b.* FROM vw_BringUps b
WHERE ((b.tdl_ref_ind = 'C' AND b.tdl_ref_no = @p_client_no)
  OR (b.tdl_ref_ind = 'M' AND b.tdl_ref_no IN (SELECT CAST(cma_matter AS text) FROM Matter WHERE cma_client = @p_client_no)))
  AND (@p_show_actioned = 'Y' OR b.wt_actioned = 'N')
  AND NOT EXISTS (SELECT 1 FROM Matter m WHERE b.tdl_ref_ind = 'M' AND m.cma_matter = b.tdl_ref_no
    AND ifnull(m.cma_sec_level, '') <> '' AND instr(',' || ifnull(@p_sec_class, '') || ',', ',' || m.cma_sec_level || ',') = 0
    AND NOT (m.cma_sec_level = '$' AND upper(m.cma_ppl) = upper(@p_sec_user)))
ORDER BY b.tdl_limit_date, b.tdl_item_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
