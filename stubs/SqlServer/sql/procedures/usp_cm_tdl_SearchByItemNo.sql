-- Stand-in for the database procedure: the bring-up numbered p_tdl_item_no, open or actioned
-- (BringUpsSearchDataSet.BringUps). Bring-ups of a matter whose security level is not among p_sec_class
-- (comma-separated) are left out, except a '$' matter whose principal is p_sec_user.
-- @p_tdl_item_no int
-- @p_sec_class varchar
-- @p_sec_user varchar
SELECT b.* FROM vw_BringUps b
WHERE b.tdl_item_no = @p_tdl_item_no
  AND NOT EXISTS (SELECT 1 FROM Matter m WHERE b.tdl_ref_ind = 'M' AND m.cma_matter = b.tdl_ref_no
    AND ifnull(m.cma_sec_level, '') <> '' AND instr(',' || ifnull(@p_sec_class, '') || ',', ',' || m.cma_sec_level || ',') = 0
    AND NOT (m.cma_sec_level = '$' AND upper(m.cma_ppl) = upper(@p_sec_user)))
ORDER BY b.tdl_limit_date, b.tdl_item_no;
