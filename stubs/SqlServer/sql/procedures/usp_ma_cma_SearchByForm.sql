-- Stand-in for the database procedure: the matters that match every filter of the search form, open, closed or all
-- (p_open O, C, else all), that the user may see (as the other matter searches), by number (at most p_max_records; 0
-- no limit). A text filter applies when not empty (p_desc: the description contains it; p_file_security: the
-- matter's security); a date range unless it runs from 1900-01-01 or before to 9998-12-31 or after; an amount range
-- unless both ends are 0.
-- @p_max_records int = 0
-- @p_act_user varchar
-- @p_sec_levels varchar
-- @p_open varchar
-- @p_work_type varchar
-- @p_desc varchar
-- @p_trust_bank varchar
-- @p_referred_by varchar
-- @p_referred_type varchar
-- @p_date_opf datetime
-- @p_date_opt datetime
-- @p_date_clf datetime
-- @p_date_clt datetime
-- @p_date_ebf datetime
-- @p_date_ebt datetime
-- @p_date_limf datetime
-- @p_date_limt datetime
-- @p_est_feef decimal
-- @p_est_feet decimal
-- @p_chg_type varchar
-- @p_gst_ex varchar
-- @p_scale varchar
-- @p_lawyer varchar
-- @p_paralegal varchar
-- @p_partner varchar
-- @p_limit_feef decimal
-- @p_limit_feet decimal
-- @p_limit_disf decimal
-- @p_limit_dist decimal
-- @p_mop varchar
-- @p_other_party_ref varchar
-- @p_bill_type varchar
-- @p_fee_basis varchar
-- @p_client_ref varchar
-- @p_status varchar
-- @p_size varchar
-- @p_file_security varchar
SELECT v.* FROM VMatter5 v
WHERE (substr(@p_open, 1, 1) NOT IN ('O', 'C') OR (substr(@p_open, 1, 1) = 'C') = (v.cma_date_cl IS NOT NULL)) AND (dbo.fn_lookup(v.cma_sec_level, @p_sec_levels, ',') > 0 OR (v.cma_sec_level = '$' AND (v.cma_ppl = @p_act_user OR v.cma_partner = @p_act_user)))
  AND (ifnull(@p_work_type, '') = '' OR v.cma_work_typ = @p_work_type) AND (ifnull(@p_desc, '') = '' OR v.cma_desc LIKE '%' || @p_desc || '%')
  AND (ifnull(@p_trust_bank, '') = '' OR v.cma_trt_bank = @p_trust_bank) AND (ifnull(@p_referred_by, '') = '' OR v.cma_refer_by = @p_referred_by) AND (ifnull(@p_referred_type, '') = '' OR v.cma_refer_type = @p_referred_type)
  AND ((@p_date_opf <= '1900-01-01 00:00:00.000' AND @p_date_opt >= '9998-12-31 00:00:00.000') OR v.cma_date_op BETWEEN @p_date_opf AND @p_date_opt) AND ((@p_date_clf <= '1900-01-01 00:00:00.000' AND @p_date_clt >= '9998-12-31 00:00:00.000') OR v.cma_date_cl BETWEEN @p_date_clf AND @p_date_clt)
  AND ((@p_date_ebf <= '1900-01-01 00:00:00.000' AND @p_date_ebt >= '9998-12-31 00:00:00.000') OR v.cma_est_bill_date BETWEEN @p_date_ebf AND @p_date_ebt) AND ((@p_date_limf <= '1900-01-01 00:00:00.000' AND @p_date_limt >= '9998-12-31 00:00:00.000') OR v.cma_limit_date BETWEEN @p_date_limf AND @p_date_limt)
  AND ((ifnull(@p_est_feef, 0) = 0 AND ifnull(@p_est_feet, 0) = 0) OR v.cma_est_fee BETWEEN @p_est_feef AND @p_est_feet) AND ((ifnull(@p_limit_feef, 0) = 0 AND ifnull(@p_limit_feet, 0) = 0) OR v.cma_wip_limit BETWEEN @p_limit_feef AND @p_limit_feet) AND ((ifnull(@p_limit_disf, 0) = 0 AND ifnull(@p_limit_dist, 0) = 0) OR v.cma_disb_lim BETWEEN @p_limit_disf AND @p_limit_dist)
  AND (ifnull(@p_chg_type, '') = '' OR v.cma_chg_type = @p_chg_type) AND (ifnull(@p_gst_ex, '') = '' OR v.cma_gst_exempt = @p_gst_ex) AND (ifnull(@p_scale, '') = '' OR v.cma_scale = @p_scale) AND (ifnull(@p_lawyer, '') = '' OR v.cma_ppl = @p_lawyer)
  AND (ifnull(@p_paralegal, '') = '' OR v.cma_paralegal = @p_paralegal) AND (ifnull(@p_partner, '') = '' OR v.cma_partner = @p_partner) AND (ifnull(@p_mop, '') = '' OR v.cma_mop = @p_mop) AND (ifnull(@p_other_party_ref, '') = '' OR v.cma_op_ref = @p_other_party_ref)
  AND (ifnull(@p_bill_type, '') = '' OR v.cma_bill_type = @p_bill_type) AND (ifnull(@p_fee_basis, '') = '' OR v.cma_fee_basis = @p_fee_basis) AND (ifnull(@p_client_ref, '') = '' OR v.cma_client_ref = @p_client_ref) AND (ifnull(@p_status, '') = '' OR v.cma_status = @p_status)
  AND (ifnull(@p_size, '') = '' OR v.cma_size = @p_size) AND (ifnull(@p_file_security, '') = '' OR v.cma_security = @p_file_security)
ORDER BY v.cma_matter
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;
