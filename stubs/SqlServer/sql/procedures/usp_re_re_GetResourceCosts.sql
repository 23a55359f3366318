-- Stand-in for the database procedure: the costs (Cost_History) of author p_mc_ppl dated p_mc_date_from to
-- p_mc_date_to (at most p_max_records; 0 no limit): p_action 'U' unbilled only, 'B' billed only, else all;
-- p_mc_tr_type a comma-separated list of transaction types, p_mc_exp_type an activity and p_bill_flag a bill flag,
-- each applied when not empty.
-- @p_action varchar
-- @p_mc_ppl varchar
-- @p_mc_date_from datetime
-- @p_mc_date_to datetime
-- @p_mc_tr_type varchar
-- @p_mc_exp_type varchar
-- @p_bill_flag varchar
-- @p_max_records int = 0
SELECT * FROM Cost_History
WHERE mc_ppl = @p_mc_ppl AND mc_date >= @p_mc_date_from AND mc_date <= @p_mc_date_to
  AND (ifnull(@p_action, '') <> 'U' OR ifnull(mc_bill_flag, '') = '') AND (ifnull(@p_action, '') <> 'B' OR mc_bill_flag = 'B')
  AND (ifnull(@p_mc_tr_type, '') = '' OR instr(',' || replace(@p_mc_tr_type, ' ', '') || ',', ',' || mc_tr_type || ',') > 0)
  AND (ifnull(@p_mc_exp_type, '') = '' OR mc_exp_type = @p_mc_exp_type)
  AND (ifnull(@p_bill_flag, '') = '' OR mc_bill_flag = @p_bill_flag)
ORDER BY mc_date, mc_ID
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;
