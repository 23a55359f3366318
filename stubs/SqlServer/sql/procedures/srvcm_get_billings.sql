-- Stand-in for the database procedure: fees and disbursements billed (mc_bill_flag 'B') by work unit from w_wu_from to
-- w_wu_to (empty: open): w_option 'D' today, any other the current month.
-- @w_wu_from varchar
-- @w_wu_to varchar
-- @w_option varchar
SELECT mc_work_unit AS work_unit, round(sum(CASE WHEN mc_tr_type <> 'D' THEN mc_amount ELSE 0 END), 2) AS fees,
  round(sum(CASE WHEN mc_tr_type = 'D' THEN mc_amount ELSE 0 END), 2) AS disbursements, count(DISTINCT mc_matter) AS matters
FROM Cost_History
WHERE mc_bill_flag = 'B' AND (ifnull(@w_wu_from, '') = '' OR mc_work_unit >= @w_wu_from) AND (ifnull(@w_wu_to, '') = '' OR mc_work_unit <= @w_wu_to)
  AND CASE WHEN @w_option = 'D' THEN date(mc_date) = date('now', 'localtime')
    ELSE strftime('%Y-%m', mc_date) = strftime('%Y-%m', 'now', 'localtime') END
GROUP BY mc_work_unit ORDER BY mc_work_unit;
