-- Stand-in for the database procedure: a matter's trust balance over all its funds (negative while it holds money,
-- positive when overdrawn) and its cleared balance (the balance less the controlled funds that have not cleared yet).
-- @matterNo int
-- @clearedBalance decimal OUTPUT
-- @balance decimal OUTPUT
SELECT ifnull(sum(mt_amount), 0) AS "@balance" FROM Trust_History WHERE mt_matter = @matterNo;
SELECT @balance + ifnull(sum(mtc_amount), 0) AS "@clearedBalance" FROM Trust_Control
WHERE mtc_matter = @matterNo AND mtc_cl_date > strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime');
