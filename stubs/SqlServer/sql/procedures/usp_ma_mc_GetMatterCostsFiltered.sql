-- Stand-in for the database procedure: the costs of a matter dated in a range (at most p_max_records; 0 no limit):
-- p_option 'U' unbilled only, 'B' billed only, else all; each other filter (type, code, bill flag, bill, author)
-- applies when not empty.
-- @p_option varchar
-- @p_matter int
-- @p_date_from datetime
-- @p_date_to datetime
-- @p_tr_type varchar
-- @p_exp_type varchar
-- @p_bill_flag varchar
-- @p_bill_inv varchar
-- @p_author varchar
-- @p_max_records int = 0
SELECT * FROM Cost_History
WHERE mc_matter = @p_matter AND mc_date >= @p_date_from AND mc_date <= @p_date_to
  AND (ifnull(@p_option, '') <> 'U' OR ifnull(mc_bill_flag, '') = '') AND (ifnull(@p_option, '') <> 'B' OR mc_bill_flag = 'B')
  AND (ifnull(@p_tr_type, '') = '' OR mc_tr_type = @p_tr_type) AND (ifnull(@p_exp_type, '') = '' OR mc_exp_type = @p_exp_type)
  AND (ifnull(@p_bill_flag, '') = '' OR mc_bill_flag = @p_bill_flag) AND (ifnull(@p_bill_inv, '') = '' OR mc_binv = @p_bill_inv)
  AND (ifnull(@p_author, '') = '' OR mc_ppl = @p_author)
ORDER BY mc_date, mc_ID
LIMIT CASE WHEN ifnull(@p_max_records, 0) > 0 THEN @p_max_records ELSE -1 END;
