-- Stand-in for the database procedure: the trust balance of one fund of a matter (negative while it holds money) and
-- its cleared balance (less the fund's controlled funds that have not cleared yet).
-- @matterNo int
-- @fundName varchar
-- @clearedBalance decimal OUTPUT
-- @balance decimal OUTPUT
SELECT ifnull(sum(mt_amount), 0) AS "@balance" FROM Trust_History WHERE mt_matter = @matterNo AND ifnull(mt_fund_no, '') = ifnull(@fundName, '');
SELECT @balance + ifnull(sum(mtc_amount), 0) AS "@clearedBalance" FROM Trust_Control
WHERE mtc_matter = @matterNo AND mtc_fund_no = ifnull(@fundName, '') AND mtc_cl_date > strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime');
