-- Stand-in for the database procedure: interest on a matter's overdue invoices (open items whose number is like
-- p_invoice_mask with a balance owing), from the date interest was last charged (else the invoice date) to p_date, at
-- the yearly rate (Par_Num3 %) of the matter's interest type (Parameters 'IR' / cma_dd_int_type). A requested p_interest
-- above 0 is charged instead, to the first such invoice. p_run 'U' charges it: a Cost_History line of type 'INT' on the
-- matter in journal p_jrnl_no, added to the invoice's balance and debits, its interest date moved to p_date. p_interest
-- returns the interest (0: none applies).
-- @p_cma_matter int
-- @p_invoice_mask varchar
-- @p_date datetime
-- @p_run varchar
-- @p_login_user varchar
-- @p_jrnl_no varchar
-- @p_ybd datetime
-- @p_pno int
-- @p_interest money OUTPUT
SELECT ifnull((SELECT p.Par_Num3 FROM Matter m JOIN Parameters p ON p.Par_Type = 'IR' AND p.Par_Code = m.cma_dd_int_type
  WHERE m.cma_matter = @p_cma_matter), 0) AS "@rate", ifnull(@p_interest, 0) AS "@requested";
SELECT min(moi_id) AS "@first" FROM OpenItem WHERE moi_matter = @p_cma_matter AND moi_ref_no LIKE @p_invoice_mask
  AND moi_balance > 0 AND julianday(date(@p_date)) > julianday(date(ifnull(moi_int_date, moi_date)));
CREATE TEMP TABLE IF NOT EXISTS interest_run (moi_id int, moi_ref_no varchar, amount decimal(15,2));
DELETE FROM interest_run;
INSERT INTO interest_run
SELECT moi_id, moi_ref_no, CASE WHEN @requested > 0 THEN CASE WHEN moi_id = @first THEN @requested ELSE 0 END
  ELSE round(moi_balance * @rate / 100.0 * (julianday(date(@p_date)) - julianday(date(ifnull(moi_int_date, moi_date)))) / 365.0, 2) END
FROM OpenItem WHERE moi_matter = @p_cma_matter AND moi_ref_no LIKE @p_invoice_mask AND moi_balance > 0
  AND julianday(date(@p_date)) > julianday(date(ifnull(moi_int_date, moi_date)));
DELETE FROM interest_run WHERE amount <= 0;
SELECT ifnull(sum(amount), 0) AS "@p_interest" FROM interest_run;
INSERT INTO Cost_History (mc_matter, mc_date, mc_tr_type, mc_amount, mc_ref_no, mc_jrnl_no, mc_nar, mc_ybd, mc_pno, mc_audit_no,
  mc_act_date, mc_act_user)
SELECT @p_cma_matter, @p_date, 'INT', amount, moi_ref_no, @p_jrnl_no, 'Interest on invoice ' || moi_ref_no, @p_ybd, @p_pno, 0,
  datetime('now', 'localtime'), @p_login_user
FROM interest_run WHERE @p_run = 'U';
UPDATE OpenItem SET moi_balance = moi_balance + (SELECT amount FROM interest_run r WHERE r.moi_id = OpenItem.moi_id),
  moi_total_debits = ifnull(moi_total_debits, 0) + (SELECT amount FROM interest_run r WHERE r.moi_id = OpenItem.moi_id),
  moi_int_date = @p_date, moi_act_user = @p_login_user
WHERE @p_run = 'U' AND moi_id IN (SELECT moi_id FROM interest_run);
DELETE FROM interest_run;
