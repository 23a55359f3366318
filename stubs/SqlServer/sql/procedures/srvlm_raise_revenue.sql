-- Stand-in for the database procedure: bills a revenue record: the amount is the revenue plus its adjustment, GST at the
-- rate of parameter 00/GST (Par_Num3 %), dated today, raised by w_login_user on bank w_bank_no; returns the billed record.
-- Error 50000 for an unknown record or one already billed.
-- @w_login_user varchar
-- @p_cr_id int
-- @w_bank_no varchar
SELECT 'Revenue record ' || ifnull(@p_cr_id, '') || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client_Revenue WHERE cr_id = @p_cr_id);
SELECT 'Revenue record ' || @p_cr_id || ' has already been billed.' AS "@error"
WHERE EXISTS (SELECT 1 FROM Client_Revenue WHERE cr_id = @p_cr_id AND ifnull(cr_bill_date, '') <> '');
UPDATE Client_Revenue SET cr_bill_amount = round(ifnull(cr_revenue, 0) + ifnull(cr_adj_rev, 0), 2),
  cr_bill_gst = round((ifnull(cr_revenue, 0) + ifnull(cr_adj_rev, 0))
    * ifnull((SELECT Par_Num3 FROM Parameters WHERE Par_Type = '00' AND Par_Code = 'GST'), 0) / 100.0, 2),
  cr_bill_date = strftime('%Y-%m-%d 00:00:00.000', 'now', 'localtime'), cr_bill_printed = 'N',
  cr_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), cr_act_user = @w_login_user
WHERE cr_id = @p_cr_id;
SELECT r.*, @w_bank_no AS bank_no, c.cm_name FROM Client_Revenue r LEFT JOIN Client c ON c.cm_client_no = r.cr_client_no
WHERE r.cr_id = @p_cr_id;
