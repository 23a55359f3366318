-- Stand-in for the database procedure: checks one receipt allocation (error 50000 otherwise): its matter, when given,
-- must exist and be open, a trust receipt (a trust bank) needs a matter, and the amount must not be 0. Returns the
-- matter with its client and trust balance.
-- @w_cstp_bank_no varchar
-- @w_cstp_date datetime
-- @w_cstp_client varchar
-- @w_cstd_tr_type varchar
-- @w_cstd_exp_typ varchar
-- @w_cstd_matter int
-- @w_cstd_trust_fund varchar
-- @w_cstd_min int
-- @w_cstd_gl_acct varchar
-- @w_cstd_details varchar
-- @w_cstd_amount decimal
SELECT 'The allocation amount cannot be 0.' AS "@error" WHERE ifnull(@w_cstd_amount, 0) = 0;
SELECT 'Matter ' || @w_cstd_matter || ' does not exist.' AS "@error"
WHERE ifnull(@w_cstd_matter, 0) <> 0 AND NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_cstd_matter);
SELECT 'Matter ' || cma_matter || ' is closed.' AS "@error" FROM Matter WHERE cma_matter = @w_cstd_matter AND cma_date_cl IS NOT NULL;
SELECT 'A trust receipt must be allocated to a matter.' AS "@error"
WHERE ifnull(@w_cstd_matter, 0) = 0 AND EXISTS (SELECT 1 FROM Bank WHERE bk_bank = @w_cstp_bank_no AND bk_type = 1);
SELECT m.cma_matter, m.cma_desc, m.cma_client, c.cm_name,
  (SELECT ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = m.cma_matter) AS trust_balance
FROM Matter m LEFT JOIN Client c ON c.cm_client_no = m.cma_client WHERE m.cma_matter = @w_cstd_matter;
