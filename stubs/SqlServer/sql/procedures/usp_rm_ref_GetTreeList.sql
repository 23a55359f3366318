-- Stand-in for the database procedure: the referral list, one row for each referral and resource it is referred
-- to, with the item's description and whether it is unread for that resource; filtered by that resource
-- (p_referred_to), unread only ('Y'), reason, who first referred it and who last did (an empty filter matches
-- all), only of items whose security level is one of the caller's or none; by resource, priority and date, at most
-- p_max_records (0: all).
-- @p_userid varchar
-- @p_sec_levels varchar
-- @p_max_records int
-- @p_referred_to varchar
-- @p_unread_only varchar
-- @p_ref_reason varchar
-- @p_ref_ins_user varchar = ''
-- @p_ref_last_referred_by varchar = ''
WITH RECURSIVE targets(ref_id, res, rest) AS (
  SELECT ref_id, '', ifnull(wt_referred_to, '') || ',' FROM File_Referrals
  UNION ALL SELECT ref_id, trim(substr(rest, 1, instr(rest, ',') - 1)), substr(rest, instr(rest, ',') + 1) FROM targets WHERE rest <> ''
)
SELECT r.ref_id, t.res AS referred_to, r.ref_file_ind, r.ref_file_no, dbo.fn_rm_item_name(r.ref_file_ind, r.ref_file_no) AS item_desc,
  r.ref_reason, r.wt_ref_reason_desc, r.ref_priority, r.ref_issue_type, r.ref_remarks, r.ref_ins_user, r.ref_ins_date,
  r.ref_last_referred_by, r.ref_last_referred_date,
  CASE WHEN EXISTS (SELECT 1 FROM File_Referrals_Unread u WHERE u.refu_ref_id = r.ref_id AND u.refu_res_no = t.res) THEN 'Y' ELSE 'N' END AS unread
FROM targets t JOIN File_Referrals r ON r.ref_id = t.ref_id
WHERE t.res <> ''
  AND (ifnull(@p_referred_to, '') = '' OR t.res = @p_referred_to)
  AND (ifnull(@p_unread_only, 'N') <> 'Y' OR EXISTS (SELECT 1 FROM File_Referrals_Unread u WHERE u.refu_ref_id = r.ref_id AND u.refu_res_no = t.res))
  AND (ifnull(@p_ref_reason, '') = '' OR r.ref_reason = @p_ref_reason)
  AND (ifnull(@p_ref_ins_user, '') = '' OR r.ref_ins_user = @p_ref_ins_user)
  AND (ifnull(@p_ref_last_referred_by, '') = '' OR r.ref_last_referred_by = @p_ref_last_referred_by)
  AND (dbo.fn_rm_sec_level(r.ref_file_ind, r.ref_file_no) = '' OR instr(ifnull(@p_sec_levels, ''), dbo.fn_rm_sec_level(r.ref_file_ind, r.ref_file_no)) > 0)
ORDER BY t.res, r.ref_priority DESC, r.ref_last_referred_date DESC, r.ref_id
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
