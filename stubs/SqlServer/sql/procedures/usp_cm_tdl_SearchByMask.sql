-- Stand-in for the database procedure: the bring-ups whose file and workflow event, task and template match the masks
-- (SQL LIKE patterns; an empty or null mask matches all), actioned ones too when p_show_actioned is 'Y'. Bring-ups of
-- a matter whose security level is not among p_sec_class (comma-separated) are left out, except a '$' matter whose
-- principal is p_sec_user.
-- @p_tdl_ref_ind varchar
-- @p_tdl_ref_no varchar
-- @p_tdl_nxt_act varchar
-- @p_tdl_nxt_task varchar
-- @p_tdl_override_template varchar
-- @p_show_actioned varchar
-- @p_sec_class varchar
-- @p_sec_user varchar
SELECT b.* FROM vw_BringUps b
WHERE ifnull(b.tdl_ref_ind, '') LIKE ifnull(nullif(@p_tdl_ref_ind, ''), '%') AND ifnull(b.tdl_ref_no, '') LIKE ifnull(nullif(@p_tdl_ref_no, ''), '%')
  AND ifnull(b.tdl_nxt_act, '') LIKE ifnull(nullif(@p_tdl_nxt_act, ''), '%') AND ifnull(b.tdl_nxt_task, '') LIKE ifnull(nullif(@p_tdl_nxt_task, ''), '%')
  AND ifnull(b.tdl_override_template, '') LIKE ifnull(nullif(@p_tdl_override_template, ''), '%')
  AND (@p_show_actioned = 'Y' OR b.wt_actioned = 'N')
  AND NOT EXISTS (SELECT 1 FROM Matter m WHERE b.tdl_ref_ind = 'M' AND m.cma_matter = b.tdl_ref_no
    AND ifnull(m.cma_sec_level, '') <> '' AND instr(',' || ifnull(@p_sec_class, '') || ',', ',' || m.cma_sec_level || ',') = 0
    AND NOT (m.cma_sec_level = '$' AND upper(m.cma_ppl) = upper(@p_sec_user)))
ORDER BY b.tdl_limit_date, b.tdl_item_no;
