-- Stand-in for the database procedure: a work unit's matters, open, closed or all (p_option O, C, else all), opened
-- on or after p_cma_date_op (NULL: any), of a work type (empty: any), that the user may see (its security level in
-- p_sec_levels, or private ('$') to the user as its lawyer or partner); with p_trust 'Y' only those holding trust
-- money, p_unbilled_bal 'Y' those with unbilled costs, p_debtor_bal 'Y' those with bills owing, p_trust_transfers
-- 'Y' those holding trust money while bills are owing; p_wip and p_disb (above 0) the least unbilled fees and
-- disbursements. At most p_max_records (0 no limit).
-- @p_cma_office varchar
-- @p_option varchar
-- @p_cma_date_op datetime
-- @p_cma_work_type varchar
-- @p_trust varchar
-- @p_unbilled_bal varchar
-- @p_debtor_bal varchar
-- @p_trust_transfers varchar
-- @p_wip decimal
-- @p_disb decimal
-- @p_max_records int = 0
-- @p_sec_levels varchar
-- @p_act_user varchar
SELECT v.* FROM VMatter5 v
WHERE v.cma_office = @p_cma_office AND (substr(@p_option, 1, 1) NOT IN ('O', 'C') OR (substr(@p_option, 1, 1) = 'C') = (v.cma_date_cl IS NOT NULL)) AND (@p_cma_date_op IS NULL OR v.cma_date_op >= @p_cma_date_op)
  AND (ifnull(@p_cma_work_type, '') = '' OR v.cma_work_typ = @p_cma_work_type)
  AND (@p_trust <> 'Y' OR v.cmac_trt_tot > 0) AND (@p_unbilled_bal <> 'Y' OR v.cmac_wip_fees + v.cmac_wip_dis <> 0)
  AND (@p_debtor_bal <> 'Y' OR v.cmac_deb_tot <> 0) AND (@p_trust_transfers <> 'Y' OR (v.cmac_trt_tot > 0 AND v.cmac_deb_tot > 0))
  AND (ifnull(@p_wip, 0) <= 0 OR v.cmac_wip_fees >= @p_wip) AND (ifnull(@p_disb, 0) <= 0 OR v.cmac_wip_dis >= @p_disb)
  AND (dbo.fn_lookup(v.cma_sec_level, @p_sec_levels, ',') > 0 OR (v.cma_sec_level = '$' AND (v.cma_ppl = @p_act_user OR v.cma_partner = @p_act_user)))
ORDER BY v.cma_matter
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;
