-- Stand-in for the database procedure: checks one voucher allocation: its matter (when given) must exist and be open,
-- a payment from a trust bank must leave the matter's trust fund in credit, and the amount must not be 0
-- (error 50000 otherwise). Returns the matter with its client and trust balance.
-- @w_payc_bank_no varchar
-- @w_payc_date datetime
-- @w_payc_client varchar
-- @w_payd_tr_type varchar
-- @w_payd_exp_typ varchar
-- @w_payd_matter int
-- @w_payd_fund_no varchar
-- @w_payd_min int
-- @w_payd_gl_acct varchar
-- @w_payd_ref_no varchar
-- @w_payd_details varchar
-- @w_payd_amount decimal
-- @w_mc_reduce_mc_id int
SELECT 'The allocation amount cannot be 0.' AS "@error" WHERE ifnull(@w_payd_amount, 0) = 0;
SELECT 'Matter ' || @w_payd_matter || ' does not exist.' AS "@error"
WHERE ifnull(@w_payd_matter, 0) <> 0 AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_payd_matter);
SELECT 'Matter ' || cma_matter || ' is closed.' AS "@error" FROM Matter WHERE cma_matter = @w_payd_matter AND cma_date_cl IS NOT NULL;
SELECT 'There are not enough funds in trust for matter ' || @w_payd_matter || '.' AS "@error"
WHERE EXISTS (SELECT 1 FROM Bank WHERE bk_bank = @w_payc_bank_no AND bk_type = 1) AND ifnull(@w_payd_matter, 0) <> 0
  AND (SELECT ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = @w_payd_matter AND ifnull(mt_fund_no, '') = ifnull(@w_payd_fund_no, '')) + @w_payd_amount > 0;
SELECT m.cma_matter, m.cma_desc, m.cma_client, c.cm_name,
  (SELECT ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = m.cma_matter) AS trust_balance
FROM Matter m LEFT JOIN Client c ON c.cm_client_no = m.cma_client WHERE m.cma_matter = @w_payd_matter;
