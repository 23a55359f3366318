-- Stand-in for the database procedure: bills request w_request_no to matter w_cma_matter (error 50000 for an
-- unknown request or matter) and answers one row, "Bill No" and "Message". Chargeable code w_chargeable N bills
-- nothing. Else the bill takes the next number of sequence BI: a fee line (type F) of w_cost with narrative
-- w_fee_nar, dated w_ybd in period w_pno on journal w_mct_jrnl_no for w_mc_ppl, and the request's unbilled costs
-- go on it; the request is marked billed on w_ybd at cost w_cost.
-- @w_login_user varchar
-- @w_cma_matter int
-- @w_bill_entity varchar
-- @w_print varchar
-- @w_fee_nar varchar
-- @w_chargeable varchar
-- @w_cost decimal
-- @w_ybd datetime
-- @w_pno int
-- @w_request_no int
-- @w_mct_jrnl_no varchar
-- @w_mc_ppl varchar
SELECT 'Request ' || @w_request_no || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Request_Fault WHERE rf_request_no = @w_request_no);
SELECT 'Matter ' || @w_cma_matter || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_cma_matter);
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now", '' AS "@bill", 'Request ' || @w_request_no || ' is not chargeable; nothing was billed.' AS "@message";
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) SELECT 'BI', 0 WHERE @w_chargeable <> 'N';
UPDATE sys_NextNumbers SET nn_last = nn_last + 1 WHERE nn_application = 'BI' AND @w_chargeable <> 'N';
SELECT CAST(nn_last AS varchar) AS "@bill", 'Request ' || @w_request_no || ' billed to matter ' || @w_cma_matter || ' on bill ' || nn_last || '.' AS "@message"
FROM sys_NextNumbers WHERE nn_application = 'BI' AND @w_chargeable <> 'N';
INSERT INTO Cost_History (mc_matter, mc_tr_type, mc_amount, mc_act_cost, mc_work_value, mc_nar, mc_binv, mc_bill_flag, mc_date, mc_ybd, mc_pno,
  mc_jrnl_no, mc_ppl, mc_ref_no, mc_sys, mc_act_date, mc_act_user)
SELECT @w_cma_matter, 'F', @w_cost, @w_cost, @w_cost, @w_fee_nar, @bill, 'B', @w_ybd, @w_ybd, @w_pno, @w_mct_jrnl_no, @w_mc_ppl,
  CAST(@w_request_no AS varchar), 'RF', @now, @w_login_user
WHERE @bill <> '';
UPDATE Cost_History SET mc_binv = @bill, mc_bill_flag = 'B'
WHERE @bill <> '' AND mc_ref_no = CAST(@w_request_no AS varchar) AND mc_sys = 'RF' AND mc_matter = @w_cma_matter AND COALESCE(mc_binv, '') = '';
UPDATE Request_Fault SET rf_chargeable = @w_chargeable, rf_billed_date = @w_ybd, rf_cost = @w_cost, rf_matter = @w_cma_matter
WHERE @bill <> '' AND rf_request_no = @w_request_no;
UPDATE Request_Fault SET rf_chargeable = @w_chargeable WHERE @bill = '' AND rf_request_no = @w_request_no;
SELECT @bill AS "Bill No", @message AS "Message";
