-- Stand-in for the database procedure: writes off a matter's unbilled costs (bill flag W) under the cost
-- journal, transaction type, year and period given; error 50000 when the matter does not exist.
-- @w_login_user varchar
-- @cma_matter int
-- @w_mct_jrnl_no varchar
-- @w_tr_type varchar
-- @w_ybd datetime
-- @w_pno int
-- @w_write_off_on_matter_closure bit
SELECT 'Matter ' || @cma_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @cma_matter);
UPDATE Cost_History SET mc_bill_flag = 'W', mc_jrnl_no = @w_mct_jrnl_no, mc_ybd = @w_ybd, mc_pno = @w_pno, mc_act_user = @w_login_user,
  mc_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime')
WHERE mc_matter = @cma_matter AND ifnull(mc_bill_flag, '') = '' AND (ifnull(@w_tr_type, '') = '' OR mc_tr_type = @w_tr_type);
