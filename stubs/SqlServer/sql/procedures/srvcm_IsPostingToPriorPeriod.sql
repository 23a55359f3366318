-- Stand-in for the database procedure: whether a posting dated p_date falls before the current financial period
-- (parameter 00-YBD: Par_Date the year's first day, Par_Num2 the current period), as one bit. The payment method,
-- bank and transaction type do not change the answer here.
-- @p_date datetime
-- @p_payment_method_code varchar
-- @p_bank_no varchar
-- @p_today datetime
-- @p_tr_type varchar
-- @result bit = 0 OUTPUT
CREATE TEMP TABLE IF NOT EXISTS posting_check (result bit);
DELETE FROM temp.posting_check;
INSERT INTO temp.posting_check
SELECT ifnull((SELECT date(@p_date) < date(Par_Date, '+' || (ifnull(Par_Num2, 1) - 1) || ' months')
  FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'YBD'), 0);
SELECT result AS "@result" FROM temp.posting_check;
SELECT result FROM temp.posting_check;
