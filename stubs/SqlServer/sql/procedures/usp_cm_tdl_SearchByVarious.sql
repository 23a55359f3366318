-- Stand-in for the database procedure: the bring-ups that match every filter given (a null filter matches all):
-- number, file (p_tdl_ref_ind, p_tdl_ref_no), due dates, client web access flag ('Y'/'N'), delegated user,
-- owner; actioned ones too when p_show_actioned is 'Y'; p_max_records 0 gives all. For p_filter_user, bring-ups
-- of a matter with a security level are left out unless it is a '$' matter whose principal is that user.
-- @p_tdl_item_no int
-- @p_tdl_ref_ind varchar
-- @p_tdl_ref_no varchar
-- @p_tdl_limit_date_from datetime
-- @p_tdl_limit_date_to datetime
-- @p_show_actioned varchar
-- @p_client_web_access_flag varchar
-- @p_tdl_officer varchar
-- @p_tdl_owner varchar
-- @p_max_records int
-- @p_filter_user varchar
SELECT b.* FROM vw_BringUps b
WHERE (@p_tdl_item_no IS NULL OR b.tdl_item_no = @p_tdl_item_no)
  AND (@p_tdl_ref_ind IS NULL OR b.tdl_ref_ind = @p_tdl_ref_ind)
  AND (@p_tdl_ref_no IS NULL OR b.tdl_ref_no = @p_tdl_ref_no)
  AND (@p_tdl_limit_date_from IS NULL OR b.tdl_limit_date >= @p_tdl_limit_date_from)
  AND (@p_tdl_limit_date_to IS NULL OR b.tdl_limit_date <= @p_tdl_limit_date_to)
  AND (@p_client_web_access_flag IS NULL OR b.tdl_client_web_access = @p_client_web_access_flag)
  AND (@p_tdl_officer IS NULL OR upper(b.tdl_officer) = upper(@p_tdl_officer))
  AND (@p_tdl_owner IS NULL OR upper(b.tdl_owner) = upper(@p_tdl_owner))
  AND (@p_show_actioned = 'Y' OR b.wt_actioned = 'N')
  AND (@p_filter_user IS NULL OR NOT EXISTS (SELECT 1 FROM Matter m WHERE b.tdl_ref_ind = 'M' AND m.cma_matter = b.tdl_ref_no
    AND ifnull(m.cma_sec_level, '') <> '' AND NOT (m.cma_sec_level = '$' AND upper(m.cma_ppl) = upper(@p_filter_user))))
ORDER BY b.tdl_limit_date, b.tdl_item_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
