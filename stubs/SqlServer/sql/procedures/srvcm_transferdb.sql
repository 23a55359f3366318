-- Stand-in for the database procedure: moves a bill that is still owing from one matter to another (which must exist):
-- the bill now belongs to the new matter (moi_trf_matter keeps the old one), with a transfer entry in each matter's
-- debtors ledger.
-- @w_from_matter int
-- @w_to_matter int
-- @w_ref_no varchar
-- @w_ybd datetime
-- @w_pno int
-- @w_login_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Matter ' || @w_to_matter || ' does not exist.' AS "@error" WHERE NOT EXISTS (SELECT 1 FROM Matter WHERE cma_matter = @w_to_matter);
SELECT 'Bill ' || ifnull(@w_ref_no, '') || ' of matter ' || @w_from_matter || ' is not owing.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM OpenItem WHERE moi_matter = @w_from_matter AND moi_ref_no = @w_ref_no AND moi_balance <> 0);
INSERT INTO Bill_History (mb_act_date, mb_act_user, mb_amount, mb_apply_inv, mb_billing_entity, mb_date, mb_matter, mb_nar, mb_pno,
  mb_ref_no, mb_sys, mb_tr_type, mb_trf_matter, mb_ybd)
SELECT @now, @w_login_user, -moi_balance, moi_ref_no, moi_billing_entity, date('now', 'localtime') || ' 00:00:00.000', @w_from_matter,
  'Transferred to matter ' || @w_to_matter, @w_pno, moi_ref_no, 'CM', 'TO', @w_to_matter, @w_ybd
FROM OpenItem WHERE moi_matter = @w_from_matter AND moi_ref_no = @w_ref_no
UNION ALL
SELECT @now, @w_login_user, moi_balance, moi_ref_no, moi_billing_entity, date('now', 'localtime') || ' 00:00:00.000', @w_to_matter,
  'Transferred from matter ' || @w_from_matter, @w_pno, moi_ref_no, 'CM', 'TI', @w_from_matter, @w_ybd
FROM OpenItem WHERE moi_matter = @w_from_matter AND moi_ref_no = @w_ref_no;
UPDATE OpenItem SET moi_matter = @w_to_matter, moi_trf_matter = @w_from_matter, moi_act_date = @now, moi_act_user = @w_login_user
WHERE moi_matter = @w_from_matter AND moi_ref_no = @w_ref_no;
