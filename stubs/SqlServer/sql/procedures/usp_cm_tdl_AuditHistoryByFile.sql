-- Stand-in for the database procedure: the bring-ups of one file (p_tdl_ref_ind, p_tdl_ref_no) that were
-- actioned ('A') or deleted ('D'), latest first, with when and by whom; p_max_records 0 gives all. Those of a
-- matter whose security level is not among p_sec_class are left out, except a '$' matter whose principal is
-- p_sec_user.
-- @p_tdl_ref_ind varchar
-- @p_tdl_ref_no varchar
-- @p_max_records int
-- @p_sec_class varchar
-- @p_sec_user varchar
SELECT a.* FROM To_Do_List_Audit a
WHERE a.tdl_ref_ind = @p_tdl_ref_ind AND a.tdl_ref_no = @p_tdl_ref_no
  AND NOT EXISTS (SELECT 1 FROM Matter m WHERE a.tdl_ref_ind = 'M' AND m.cma_matter = a.tdl_ref_no
    AND ifnull(m.cma_sec_level, '') <> '' AND instr(',' || ifnull(@p_sec_class, '') || ',', ',' || m.cma_sec_level || ',') = 0
    AND NOT (m.cma_sec_level = '$' AND upper(m.cma_ppl) = upper(@p_sec_user)))
ORDER BY a.tdl_audit_date DESC
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
