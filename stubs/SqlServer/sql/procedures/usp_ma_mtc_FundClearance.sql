-- Stand-in for the database procedure: controlled (uncleared) trust funds of a matter's fund, whose clearance date must
-- still be p_current_cl_date (error 50000 if not, or if the fund has none). 'CLEAR' has them clear p_days days from
-- today (0: cleared now, nothing controlled any more); 'UPDATE' moves the controlled amount by p_alter_amount. The
-- fund's receipts take the new clearance date.
-- @p_action varchar
-- @p_mtc_matter int
-- @p_mtc_fund_no varchar
-- @p_days int
-- @p_alter_amount decimal
-- @p_current_cl_date datetime
SELECT 'The controlled funds of matter ' || @p_mtc_matter || ' were changed by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Trust_Control WHERE mtc_matter = @p_mtc_matter AND mtc_fund_no = ifnull(@p_mtc_fund_no, '')
  AND date(mtc_cl_date) = date(@p_current_cl_date));
SELECT CASE WHEN upper(@p_action) = 'CLEAR' THEN date('now', 'localtime', '+' || ifnull(@p_days, 0) || ' days') || ' 00:00:00.000'
  ELSE mtc_cl_date END AS "@cl_date"
FROM Trust_Control WHERE mtc_matter = @p_mtc_matter AND mtc_fund_no = ifnull(@p_mtc_fund_no, '');
UPDATE Trust_Control SET mtc_cl_date = @cl_date,
  mtc_amount = CASE WHEN upper(@p_action) = 'CLEAR' AND ifnull(@p_days, 0) <= 0 THEN 0
                    WHEN upper(@p_action) = 'UPDATE' THEN max(0, mtc_amount + ifnull(@p_alter_amount, 0)) ELSE mtc_amount END
WHERE mtc_matter = @p_mtc_matter AND mtc_fund_no = ifnull(@p_mtc_fund_no, '');
UPDATE Trust_History SET mt_cl_date = @cl_date
WHERE upper(@p_action) = 'CLEAR' AND mt_matter = @p_mtc_matter AND ifnull(mt_fund_no, '') = ifnull(@p_mtc_fund_no, '') AND mt_amount < 0
  AND mt_cl_date > strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime');
