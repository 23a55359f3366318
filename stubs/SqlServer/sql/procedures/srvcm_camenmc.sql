-- Stand-in for the database procedure: the matters from w_nof to w_not (0: open) past a limit: w_filter 'W' unbilled WIP
-- over cma_wip_limit, 'D' unbilled disbursements over cma_disb_lim, 'E' recorded fees over the estimate cma_est_fee, any
-- other value all three; one row per matter and exception, for w_login_user's workbench.
-- @w_filter varchar
-- @w_nof varchar
-- @w_not varchar
-- @w_login_user varchar
WITH t AS (SELECT m.cma_matter, m.cma_desc, m.cma_partner, m.cma_wip_limit, m.cma_disb_lim, m.cma_est_fee,
    (SELECT ifnull(sum(mc_amount), 0) FROM Cost_History WHERE mc_matter = m.cma_matter AND ifnull(mc_bill_flag, '') = '' AND mc_tr_type <> 'D') AS wip,
    (SELECT ifnull(sum(mc_amount), 0) FROM Cost_History WHERE mc_matter = m.cma_matter AND ifnull(mc_bill_flag, '') = '' AND mc_tr_type = 'D') AS disb,
    (SELECT ifnull(sum(mc_amount), 0) FROM Cost_History WHERE mc_matter = m.cma_matter AND mc_tr_type <> 'D') AS fees
  FROM Matter m WHERE (ifnull(CAST(@w_nof AS int), 0) = 0 OR m.cma_matter >= CAST(@w_nof AS int))
    AND (ifnull(CAST(@w_not AS int), 0) = 0 OR m.cma_matter <= CAST(@w_not AS int)))
SELECT cma_matter, cma_desc, cma_partner, 'WIP limit' AS exception, cma_wip_limit AS limit_amount, round(wip, 2) AS amount FROM t
WHERE ifnull(@w_filter, '') NOT IN ('D', 'E') AND ifnull(cma_wip_limit, 0) > 0 AND wip > cma_wip_limit
UNION ALL
SELECT cma_matter, cma_desc, cma_partner, 'Disbursement limit', cma_disb_lim, round(disb, 2) FROM t
WHERE ifnull(@w_filter, '') NOT IN ('W', 'E') AND ifnull(cma_disb_lim, 0) > 0 AND disb > cma_disb_lim
UNION ALL
SELECT cma_matter, cma_desc, cma_partner, 'Estimated fee', cma_est_fee, round(fees, 2) FROM t
WHERE ifnull(@w_filter, '') NOT IN ('W', 'D') AND ifnull(cma_est_fee, 0) > 0 AND fees > cma_est_fee
ORDER BY 1, 4;
