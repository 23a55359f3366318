-- Stand-in for the database procedure: the billing and debtor options of office w_office (GetOfficeParameters;
-- w_validate is taken, not stored), kept in Processing_Options (one row per option, group OFFICE, key w_office).
-- w_action 'GET' returns them as one row ('' or 0 for an option never saved), 'UPDATE' stores the values passed.
-- @w_login_user varchar
-- @w_action varchar
-- @w_validate varchar
-- @w_office varchar
-- @w_name varchar
-- @w_bi_ad varchar
-- @w_bi_aw varchar
-- @w_bi_bd varchar
-- @w_bi_bf varchar
-- @w_bi_dc varchar
-- @w_bi_wd varchar
-- @w_bi_wi varchar
-- @w_bi_dr varchar
-- @w_bi_rec varchar
-- @w_bi_rch varchar
-- @w_db_ad varchar
-- @w_db_ai varchar
-- @w_db_af varchar
-- @w_db_bd varchar
-- @w_db_bf varchar
-- @w_db_bi varchar
-- @w_super_acct varchar
SELECT * FROM (SELECT @w_office AS w_office,
  ifnull(max(CASE WHEN po_name = 'w_name' THEN po_value END), '') AS w_name,
  ifnull(max(CASE WHEN po_name = 'w_bi_ad' THEN po_value END), '') AS w_bi_ad,
  ifnull(max(CASE WHEN po_name = 'w_bi_aw' THEN po_value END), '') AS w_bi_aw,
  ifnull(max(CASE WHEN po_name = 'w_bi_bd' THEN po_value END), '') AS w_bi_bd,
  ifnull(max(CASE WHEN po_name = 'w_bi_bf' THEN po_value END), '') AS w_bi_bf,
  ifnull(max(CASE WHEN po_name = 'w_bi_dc' THEN po_value END), '') AS w_bi_dc,
  ifnull(max(CASE WHEN po_name = 'w_bi_wd' THEN po_value END), '') AS w_bi_wd,
  ifnull(max(CASE WHEN po_name = 'w_bi_wi' THEN po_value END), '') AS w_bi_wi,
  ifnull(max(CASE WHEN po_name = 'w_bi_dr' THEN po_value END), '') AS w_bi_dr,
  ifnull(max(CASE WHEN po_name = 'w_bi_rec' THEN po_value END), '') AS w_bi_rec,
  ifnull(max(CASE WHEN po_name = 'w_bi_rch' THEN po_value END), '') AS w_bi_rch,
  ifnull(max(CASE WHEN po_name = 'w_db_ad' THEN po_value END), '') AS w_db_ad,
  ifnull(max(CASE WHEN po_name = 'w_db_ai' THEN po_value END), '') AS w_db_ai,
  ifnull(max(CASE WHEN po_name = 'w_db_af' THEN po_value END), '') AS w_db_af,
  ifnull(max(CASE WHEN po_name = 'w_db_bd' THEN po_value END), '') AS w_db_bd,
  ifnull(max(CASE WHEN po_name = 'w_db_bf' THEN po_value END), '') AS w_db_bf,
  ifnull(max(CASE WHEN po_name = 'w_db_bi' THEN po_value END), '') AS w_db_bi,
  ifnull(max(CASE WHEN po_name = 'w_super_acct' THEN po_value END), '') AS w_super_acct
FROM Processing_Options WHERE po_group = 'OFFICE' AND po_key = @w_office) WHERE @w_action = 'GET';
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
INSERT OR REPLACE INTO Processing_Options (po_group, po_key, po_name, po_value, po_act_user, po_act_date)
SELECT 'OFFICE', @w_office, 'w_name', @w_name, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_bi_ad', @w_bi_ad, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_bi_aw', @w_bi_aw, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_bi_bd', @w_bi_bd, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_bi_bf', @w_bi_bf, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_bi_dc', @w_bi_dc, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_bi_wd', @w_bi_wd, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_bi_wi', @w_bi_wi, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_bi_dr', @w_bi_dr, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_bi_rec', @w_bi_rec, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_bi_rch', @w_bi_rch, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_db_ad', @w_db_ad, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_db_ai', @w_db_ai, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_db_af', @w_db_af, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_db_bd', @w_db_bd, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_db_bf', @w_db_bf, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_db_bi', @w_db_bi, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'OFFICE', @w_office, 'w_super_acct', @w_super_acct, @w_login_user, @now WHERE @w_action = 'UPDATE';
