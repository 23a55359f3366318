-- Stand-in for the database procedure: whether requiredAmount can be paid from a matter's trust fund: errorMsg when the
-- fund holds less; warningMsg when part of it has not cleared yet, or (checkBankBalance) when the trust bank would be
-- overdrawn.
-- @bankNumber varchar
-- @requiredAmount decimal
-- @matterNo int
-- @trustFundName varchar
-- @isReceiptReversal bit = 0
-- @checkBankBalance bit = 1
-- @errorMsg varchar OUTPUT
-- @warningMsg varchar OUTPUT
SELECT '' AS "@errorMsg", '' AS "@warningMsg",
  -(SELECT ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = @matterNo AND ifnull(mt_fund_no, '') = ifnull(@trustFundName, '')) AS "@held";
SELECT @held - ifnull((SELECT sum(mtc_amount) FROM Trust_Control WHERE mtc_matter = @matterNo AND mtc_fund_no = ifnull(@trustFundName, '')
  AND mtc_cl_date > strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')), 0) AS "@cleared";
SELECT 'Bank ' || ifnull(@bankNumber, '') || ' would be overdrawn.' AS "@warningMsg"
FROM Bank WHERE @checkBankBalance AND bk_bank = @bankNumber AND bk_cash_balance < @requiredAmount;
SELECT 'Only ' || @cleared || ' of the funds in trust for matter ' || @matterNo || ' have cleared.' AS "@warningMsg"
WHERE @requiredAmount > @cleared AND @requiredAmount <= @held;
SELECT 'There are not enough funds in trust for matter ' || @matterNo || ': ' || @held || ' held.' AS "@errorMsg"
WHERE @requiredAmount > @held;
