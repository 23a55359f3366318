-- Stand-in for the database procedure: overdue notices. The bills overdue by at least w_days days (past the bill date
-- and the debtor's credit terms, else 30 days) that owe at least w_value, of the debtors (w_rsequence 'D') or matters
-- (otherwise) from w_keyf to w_keyt whose matter's method of payment lies from w_mopf to w_mopt, leaving out matters
-- holding trust money unless w_ignore is 'Y' (and only the bills listed in w_invoice_and_matter_ref, an XML list of
-- invoice/matter/refno, when given), each get their next notice (number, date and amount); with w_create_bup 'Y' a
-- bring-up for w_notice_user falls due w_days_bup days on, numbered from sequence TO as every bring-up is. Returns one notice line per bill.
-- @w_rsequence varchar
-- @w_keyf varchar
-- @w_keyt varchar
-- @w_mopf varchar
-- @w_mopt varchar
-- @w_value decimal
-- @w_days int
-- @w_print int
-- @w_ignore varchar
-- @w_show_int varchar
-- @w_create_bup varchar
-- @w_days_bup int
-- @w_login_user varchar
-- @w_notice_user varchar
-- @w_invoice_and_matter_ref varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now",
  replace(replace(replace(replace(ifnull(@w_invoice_and_matter_ref, ''), ' ', ''), char(13), ''), char(10), ''), char(9), '') AS "@only";
CREATE TEMP TABLE IF NOT EXISTS noticing (moi_id int);
DELETE FROM temp.noticing;
INSERT INTO temp.noticing
SELECT o.moi_id FROM OpenItem o LEFT JOIN Matter m ON m.cma_matter = o.moi_matter LEFT JOIN Client c ON c.cm_client_no = o.moi_billing_entity
WHERE o.moi_balance > 0 AND o.moi_balance >= ifnull(@w_value, 0)
  AND julianday('now', 'localtime') - julianday(date(o.moi_date, '+' || ifnull(CAST(nullif(c.cm_credit_terms, '') AS int), 30) || ' days')) >= ifnull(@w_days, 0)
  AND ((@w_rsequence = 'D' AND o.moi_billing_entity BETWEEN @w_keyf AND @w_keyt)
       OR (@w_rsequence <> 'D' AND o.moi_matter BETWEEN CAST(@w_keyf AS int) AND CAST(@w_keyt AS int)))
  AND ifnull(m.cma_mop, '') BETWEEN ifnull(@w_mopf, '') AND ifnull(@w_mopt, '')
  AND (@w_ignore = 'Y' OR (SELECT ifnull(sum(mt_amount), 0) FROM Trust_History WHERE mt_matter = o.moi_matter) >= 0)
  AND (instr(@only, '<invoice>') = 0
       OR instr(@only, '<invoice><matter>' || o.moi_matter || '</matter><refno>' || replace(o.moi_ref_no, ' ', '') || '</refno></invoice>') > 0);
UPDATE OpenItem SET moi_notice_no = ifnull(moi_notice_no, 0) + 1, moi_notice_date = @now, moi_notice_amount = moi_balance
WHERE moi_id IN (SELECT moi_id FROM temp.noticing);
INSERT OR IGNORE INTO sys_NextNumbers (nn_application, nn_last) VALUES ('TO', 0);
INSERT INTO To_Do_List (tdl_item_no, tdl_act_date, tdl_act_user, tdl_details, tdl_limit_date, tdl_officer, tdl_owner, tdl_ref_ind, tdl_ref_no)
SELECT (SELECT nn_last FROM sys_NextNumbers WHERE nn_application = 'TO') + row_number() OVER (ORDER BY o.moi_id), @now, @w_login_user, 'Overdue notice ' || o.moi_notice_no || ' sent for bill ' || o.moi_ref_no,
  date('now', 'localtime', '+' || ifnull(@w_days_bup, 0) || ' days') || ' 00:00:00.000', @w_notice_user, @w_notice_user, 'M', CAST(o.moi_matter AS text)
FROM OpenItem o WHERE @w_create_bup = 'Y' AND o.moi_id IN (SELECT moi_id FROM temp.noticing);
UPDATE sys_NextNumbers SET nn_last = nn_last + (SELECT count(*) FROM temp.noticing) WHERE nn_application = 'TO' AND @w_create_bup = 'Y';
SELECT o.moi_billing_entity AS debtor, c.cm_name AS debtor_name, o.moi_matter AS matter, m.cma_desc AS matter_desc, o.moi_ref_no AS bill,
  o.moi_date AS date, o.moi_balance AS balance, o.moi_notice_no AS notice_no, o.moi_notice_date AS notice_date
FROM OpenItem o LEFT JOIN Matter m ON m.cma_matter = o.moi_matter LEFT JOIN Client c ON c.cm_client_no = o.moi_billing_entity
WHERE o.moi_id IN (SELECT moi_id FROM temp.noticing) ORDER BY o.moi_billing_entity, o.moi_matter, o.moi_date;
