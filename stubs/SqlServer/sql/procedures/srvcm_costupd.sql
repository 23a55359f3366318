-- Stand-in for the database procedure: changes a matter cost (w_id). w_action 'HIDE' hides it from statements
-- (mc_flag 'H') and 'SHOW' shows it again; 'EXCLUDE' leaves it out of billing (mc_bill_flag 'X') and 'INCLUDE' puts it
-- back; 'REVERSE' adds a reversing cost (the amounts negated, pointing at the original) and marks the original
-- reversed (mc_flag 'R'); 'SPLIT' reverses it and shares it equally among the open matters of entity w_matters (the
-- rounding on the first); 'TRANSFER' moves it to matter w_matters (mc_trf_matter keeps the old one) and 'TRANSFERU'
-- to author w_matters, both if its action date is still p_mc_act_date. A billed or reversed cost cannot be reversed,
-- split, excluded or moved (error 50000). w_recost 'Y' asks for a new costing on the new matter; the values are kept.
-- @w_action varchar
-- @w_matters varchar
-- @w_id int
-- @w_login_user varchar
-- @w_recost varchar = 'N'
-- @p_mc_act_date datetime = NULL
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", upper(@w_action) AS "@action";
SELECT 'Cost ' || @w_id || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Cost_History WHERE mc_ID = @w_id);
SELECT 'Cost ' || mc_ID || ' has been billed or reversed.' AS "@error" FROM Cost_History
WHERE mc_ID = @w_id AND @action IN ('REVERSE', 'SPLIT', 'EXCLUDE', 'TRANSFER', 'TRANSFERU') AND (ifnull(mc_binv, '') <> '' OR ifnull(mc_flag, '') = 'R');
SELECT 'The cost was changed or deleted by another user.' AS "@error" FROM Cost_History
WHERE mc_ID = @w_id AND @action IN ('TRANSFER', 'TRANSFERU') AND mc_act_date <> @p_mc_act_date;
SELECT 'Matter ' || ifnull(@w_matters, '') || ' does not exist.' AS "@error"
WHERE @action = 'TRANSFER' AND NOT EXISTS (SELECT 1 FROM Matter WHERE CAST(cma_matter AS text) = @w_matters);
SELECT 'Entity ' || ifnull(@w_matters, '') || ' has no open matter.' AS "@error"
WHERE @action = 'SPLIT' AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_client = @w_matters AND cma_date_cl IS NULL);
UPDATE Cost_History SET mc_flag = CASE @action WHEN 'HIDE' THEN 'H' ELSE '' END WHERE mc_ID = @w_id AND @action IN ('HIDE', 'SHOW');
UPDATE Cost_History SET mc_bill_flag = CASE @action WHEN 'EXCLUDE' THEN 'X' ELSE '' END WHERE mc_ID = @w_id AND @action IN ('EXCLUDE', 'INCLUDE');
INSERT INTO Cost_History (mc_act_cost, mc_act_date, mc_act_user, mc_amount, mc_bank_no, mc_binv, mc_bill_flag, mc_date, mc_exp_type, mc_flag,
  mc_gst_flag, mc_gst_paid, mc_jrnl_no, mc_matter, mc_nar, mc_person_no, mc_pno, mc_ppl, mc_reduce_mc_id, mc_ref_no, mc_remarks, mc_scale_amount,
  mc_scale_units, mc_sys, mc_tr_type, mc_units, mc_work_unit, mc_work_value, mc_ybd)
SELECT -mc_act_cost, @now, @w_login_user, -mc_amount, mc_bank_no, '', '', date('now', 'localtime') || ' 00:00:00.000', mc_exp_type, 'R',
  mc_gst_flag, -mc_gst_paid, mc_jrnl_no, mc_matter, mc_nar, mc_person_no, mc_pno, mc_ppl, mc_ID, mc_ref_no, 'Reversal of cost ' || mc_ID,
  -mc_scale_amount, -mc_scale_units, mc_sys, mc_tr_type, -mc_units, mc_work_unit, -mc_work_value, mc_ybd
FROM Cost_History WHERE mc_ID = @w_id AND @action IN ('REVERSE', 'SPLIT');
CREATE TEMP TABLE IF NOT EXISTS splitting (matter int, share decimal);
DELETE FROM temp.splitting;
INSERT INTO temp.splitting
SELECT m.cma_matter, round(c.mc_amount / (SELECT count(*) FROM Matter WHERE cma_client = @w_matters AND cma_date_cl IS NULL), 2)
  + CASE WHEN m.cma_matter = (SELECT min(cma_matter) FROM Matter WHERE cma_client = @w_matters AND cma_date_cl IS NULL)
    THEN c.mc_amount - (SELECT count(*) FROM Matter WHERE cma_client = @w_matters AND cma_date_cl IS NULL)
      * round(c.mc_amount / (SELECT count(*) FROM Matter WHERE cma_client = @w_matters AND cma_date_cl IS NULL), 2) ELSE 0 END
FROM Matter m JOIN Cost_History c ON c.mc_ID = @w_id
WHERE @action = 'SPLIT' AND m.cma_client = @w_matters AND m.cma_date_cl IS NULL;
INSERT INTO Cost_History (mc_act_cost, mc_act_date, mc_act_user, mc_amount, mc_bank_no, mc_binv, mc_bill_flag, mc_date, mc_exp_type, mc_flag,
  mc_gst_flag, mc_jrnl_no, mc_matter, mc_nar, mc_person_no, mc_pno, mc_ppl, mc_ref_no, mc_remarks, mc_sys, mc_tr_type, mc_trf_matter, mc_units,
  mc_work_unit, mc_ybd)
SELECT s.share, @now, @w_login_user, s.share, c.mc_bank_no, '', '', c.mc_date, c.mc_exp_type, '', c.mc_gst_flag, c.mc_jrnl_no, s.matter, c.mc_nar,
  c.mc_person_no, c.mc_pno, c.mc_ppl, c.mc_ref_no, 'Share of cost ' || c.mc_ID, c.mc_sys, c.mc_tr_type, c.mc_matter, c.mc_units, c.mc_work_unit, c.mc_ybd
FROM temp.splitting s JOIN Cost_History c ON c.mc_ID = @w_id;
UPDATE Cost_History SET mc_flag = 'R' WHERE mc_ID = @w_id AND @action IN ('REVERSE', 'SPLIT');
UPDATE Cost_History SET mc_trf_matter = mc_matter, mc_matter = CAST(@w_matters AS int) WHERE mc_ID = @w_id AND @action = 'TRANSFER';
UPDATE Cost_History SET mc_person_no = @w_matters WHERE mc_ID = @w_id AND @action = 'TRANSFERU';
UPDATE Cost_History SET mc_act_date = @now, mc_act_user = @w_login_user WHERE mc_ID = @w_id;
