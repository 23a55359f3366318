-- Stand-in for the database procedure: the chart search. Each filter given (account number and sub account from,
-- description, classification and work unit starting with, ledger = company) narrows it; p_type names the search the
-- screen ran. Each account comes with its balance for the year p_ybd (null: the current year, glf_year_ind 'C').
-- @p_type varchar
-- @p_max_records int
-- @p_acct_no varchar
-- @p_desc varchar
-- @p_ledger varchar
-- @p_acct_code varchar
-- @p_work_unit varchar
-- @p_sub_acct_no varchar
-- @p_ybd datetime
SELECT c.*, ifnull((SELECT sum(glf_amount) FROM gl_history WHERE glf_acct_no = c.gl_acct_no
    AND ((@p_ybd IS NULL AND glf_year_ind = 'C') OR date(glf_ybd) = date(@p_ybd))), 0) AS gl_balance
FROM Chart c
WHERE (ifnull(@p_acct_no, '') = '' OR c.gl_acct_no >= @p_acct_no)
  AND (ifnull(@p_desc, '') = '' OR c.gl_descript LIKE @p_desc || '%')
  AND (ifnull(@p_ledger, '') = '' OR c.gl_co = @p_ledger)
  AND (ifnull(@p_acct_code, '') = '' OR c.gl_acct_code LIKE @p_acct_code || '%')
  AND (ifnull(@p_work_unit, '') = '' OR c.gl_work_unit LIKE @p_work_unit || '%')
  AND (ifnull(@p_sub_acct_no, '') = '' OR c.gl_sub_acct_no >= @p_sub_acct_no)
ORDER BY c.gl_acct_no
LIMIT CASE WHEN @p_max_records > 0 THEN @p_max_records ELSE -1 END;
