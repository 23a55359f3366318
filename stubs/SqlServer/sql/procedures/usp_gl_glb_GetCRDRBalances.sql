-- Stand-in for the database procedure: the totals of a bank's cash book deposits (credits to the bank, amounts above 0)
-- and withdrawals, reconciled (p_reconciled_ind 'Y'), not ('N') or either.
-- @p_glb_bk_code varchar
-- @p_reconciled_ind varchar
SELECT round(ifnull(sum(CASE WHEN glb_amount > 0 THEN glb_amount ELSE 0 END), 0), 2) AS cr_balance,
  round(ifnull(sum(CASE WHEN glb_amount < 0 THEN glb_amount ELSE 0 END), 0), 2) AS dr_balance, count(*) AS items
FROM gl_bank_rec WHERE glb_bk_code = @p_glb_bk_code
  AND (ifnull(@p_reconciled_ind, '') NOT IN ('Y', 'N') OR glb_rec_flag = @p_reconciled_ind);
