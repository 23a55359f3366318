-- Stand-in for the database procedure: the bring-ups owned by p_tdl_owner due between the two dates,
-- actioned ones too when p_show_actioned is 'Y'; p_max_records 0 gives all.
-- Bring-ups of a matter whose security level is not among p_sec_class (comma-separated) are left out, except a
-- '$' matter whose principal is p_sec_user.
-- @p_tdl_owner varchar
-- @p_tdl_limit_date_from datetime
-- @p_tdl_limit_date_to datetime
-- @p_show_actioned varchar
-- @p_max_records int
-- @p_user_id varchar
-- @p_sec_class varchar
-- @p_sec_user varchar
SELECT b.* FROM vw_BringUps b
WHERE upper(b.tdl_owner) = upper(@p_tdl_owner)
  AND (@p_tdl_limit_date_from IS NULL OR b.tdl_limit_date >= @p_tdl_limit_date_from)
  AND (@p_tdl_limit_date_to IS NULL OR b.tdl_limit_date <= @p_tdl_limit_date_to)
  AND (@p_show_actioned = 'Y' OR b.wt_actioned = 'N')
  AND NOT EXISTS (SELECT 1 FROM Matter m WHERE b.tdl_ref_ind = 'M' AND m.cma_matter = b.tdl_ref_no
    AND ifnull(m.cma_sec_level, '') <> '' AND instr(',' || ifnull(@p_sec_class, '') || ',', ',' || m.cma_sec_level || ',') = 0
    AND NOT (m.cma_sec_level = '$' AND upper(m.cma_ppl) = upper(@p_sec_user)))
ORDER BY b.tdl_limit_date, b.tdl_item_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
