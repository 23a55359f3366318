-- Stand-in for the database procedure: the open bring-ups delegated to p_user whose reminder is set
-- ('Y') and due by p_reminder_datetime.
-- Bring-ups of a matter whose security level is not among p_sec_class (comma-separated) are left out, except a
-- '$' matter whose principal is p_sec_user.
-- @p_user varchar
-- @p_reminder_datetime datetime
-- @p_sec_class varchar
-- @p_sec_user varchar
SELECT b.* FROM vw_BringUps b
WHERE b.wt_actioned = 'N' AND upper(b.tdl_officer) = upper(@p_user) AND b.tdl_reminder_flag = 'Y' AND b.tdl_reminder_datetime <= @p_reminder_datetime
  AND NOT EXISTS (SELECT 1 FROM Matter m WHERE b.tdl_ref_ind = 'M' AND m.cma_matter = b.tdl_ref_no
    AND ifnull(m.cma_sec_level, '') <> '' AND instr(',' || ifnull(@p_sec_class, '') || ',', ',' || m.cma_sec_level || ',') = 0
    AND NOT (m.cma_sec_level = '$' AND upper(m.cma_ppl) = upper(@p_sec_user)))
ORDER BY b.tdl_reminder_datetime, b.tdl_item_no;
