-- Stand-in for the database procedure: the print data (FormsDataSet.FormData) of the open bring-ups delegated
-- to p_tdl_officer due between the two dates, one row each with what it is about. Those of a matter whose
-- security level is not among p_sec_class are left out, except a '$' matter whose principal is p_sec_user.
-- @p_tdl_officer varchar
-- @p_tdl_limit_date_from datetime
-- @p_tdl_limit_date_to datetime
-- @p_sec_class varchar
-- @p_sec_user varchar
SELECT b.tdl_item_no, b.tdl_limit_date, b.tdl_priority, b.tdl_officer, b.tdl_owner, b.tdl_ref_ind, b.tdl_ref_no,
  b.wt_type, b.wt_reference, b.wt_details, b.tdl_details, b.tdl_nxt_act, b.tdl_nxt_task
FROM vw_BringUps b
WHERE b.wt_actioned = 'N' AND upper(b.tdl_officer) = upper(@p_tdl_officer)
  AND b.tdl_limit_date >= @p_tdl_limit_date_from AND b.tdl_limit_date <= @p_tdl_limit_date_to
  AND NOT EXISTS (SELECT 1 FROM Matter m WHERE b.tdl_ref_ind = 'M' AND m.cma_matter = b.tdl_ref_no
    AND ifnull(m.cma_sec_level, '') <> '' AND instr(',' || ifnull(@p_sec_class, '') || ',', ',' || m.cma_sec_level || ',') = 0
    AND NOT (m.cma_sec_level = '$' AND upper(m.cma_ppl) = upper(@p_sec_user)))
ORDER BY b.tdl_limit_date, b.tdl_priority, b.tdl_item_no;
