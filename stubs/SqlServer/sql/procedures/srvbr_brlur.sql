-- Stand-in for the database procedure: the bank reconciliation report of a bank as at w_date: each unreconciled cash book
-- item to that date, with the bank's name, the cash book balance (GL transactions on the bank to the date, plus the
-- opening balance of parameter BR/bank), the unreconciled total, the adjustments and the statement balance they give.
-- @w_bank_no varchar
-- @w_cb_reporting_option varchar
-- @w_date datetime
-- @w_year_ind varchar
-- @w_pno int
-- @w_user_id varchar
SELECT 'Bank ' || ifnull(@w_bank_no, '') || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Bank WHERE bk_bank = @w_bank_no);
SELECT round(ifnull((SELECT Par_Num3 FROM Parameters WHERE Par_Type = 'BR' AND Par_Code = @w_bank_no), 0)
  + ifnull((SELECT sum(glf_amount) FROM gl_history WHERE glf_bank_no = @w_bank_no AND glf_acct_no IN (SELECT gl_acct_no FROM Chart WHERE gl_bank = @w_bank_no)
    AND date(glf_date) <= date(@w_date)), 0), 2) AS "@cash_book",
  round(ifnull((SELECT sum(glb_amount) FROM gl_bank_rec WHERE glb_bk_code = @w_bank_no AND glb_rec_flag = 'N' AND date(glb_date) <= date(@w_date)), 0), 2) AS "@unreconciled",
  round(ifnull((SELECT sum(bra_amount) FROM Bank_Rec_Adjustments WHERE bra_bank_no = @w_bank_no AND date(bra_date) <= date(@w_date)), 0), 2) AS "@adjustments";
SELECT @w_bank_no AS bank_no, k.bk_name, date(@w_date) AS report_date, @w_user_id AS printed_by, @cash_book AS cash_book_balance,
  @unreconciled AS unreconciled_total, @adjustments AS adjustments_total, round(@cash_book - @unreconciled + @adjustments, 2) AS statement_balance,
  b.glb_id, b.glb_date, b.glb_ref, b.glb_nar, b.glb_amount
FROM Bank k LEFT JOIN gl_bank_rec b ON b.glb_bk_code = k.bk_bank AND b.glb_rec_flag = 'N' AND date(b.glb_date) <= date(@w_date)
WHERE k.bk_bank = @w_bank_no ORDER BY b.glb_date, b.glb_id;
