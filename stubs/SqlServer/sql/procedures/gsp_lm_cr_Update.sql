-- Stand-in for the database procedure: saves a client's revenue record for a period. 'Add' inserts it (error 50000 for a
-- client without percentage matters), 'Modify' updates it if its action date is still the one read.
-- @p_action varchar
-- @p_cr_act_date varchar
-- @p_cr_act_user varchar
-- @p_cr_adj_rev decimal
-- @p_cr_bill_amount decimal
-- @p_cr_bill_date varchar
-- @p_cr_bill_gst decimal
-- @p_cr_client_no varchar
-- @p_cr_comments varchar
-- @p_cr_id int
-- @p_cr_pno int
-- @p_cr_rev_ind varchar
-- @p_cr_revenue decimal
-- @p_cr_ybd varchar
-- @p_cr_year_ind varchar
-- @p_cr_bill_printed varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Client ' || ifnull(@p_cr_client_no, '') || ' has no percentage matters.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Client_Matters_PC WHERE clp_client_no = @p_cr_client_no);
SELECT 'The revenue record was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Client_Revenue WHERE cr_id = @p_cr_id AND cr_act_date = @p_cr_act_date);
INSERT INTO Client_Revenue (cr_adj_rev, cr_bill_amount, cr_bill_date, cr_bill_gst, cr_client_no, cr_comments, cr_pno, cr_rev_ind,
  cr_revenue, cr_ybd, cr_year_ind, cr_bill_printed, cr_act_date, cr_act_user)
SELECT @p_cr_adj_rev, @p_cr_bill_amount, @p_cr_bill_date, @p_cr_bill_gst, @p_cr_client_no, @p_cr_comments, @p_cr_pno, @p_cr_rev_ind,
  @p_cr_revenue, @p_cr_ybd, @p_cr_year_ind, @p_cr_bill_printed, @now, @p_cr_act_user
WHERE @p_action = 'Add';
UPDATE Client_Revenue SET cr_adj_rev = @p_cr_adj_rev, cr_bill_amount = @p_cr_bill_amount, cr_bill_date = @p_cr_bill_date,
  cr_bill_gst = @p_cr_bill_gst, cr_client_no = @p_cr_client_no, cr_comments = @p_cr_comments, cr_pno = @p_cr_pno,
  cr_rev_ind = @p_cr_rev_ind, cr_revenue = @p_cr_revenue, cr_ybd = @p_cr_ybd, cr_year_ind = @p_cr_year_ind,
  cr_bill_printed = @p_cr_bill_printed, cr_act_date = @now, cr_act_user = @p_cr_act_user
WHERE @p_action = 'Modify' AND cr_id = @p_cr_id;
