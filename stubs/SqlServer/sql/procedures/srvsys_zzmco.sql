-- Stand-in for the database procedure: the options of company w_company (GetCompanyOptions; w_validate is taken,
-- not stored), kept in Processing_Options (one row per option, group COMPANY, key w_company). w_action 'GET'
-- returns them as one row ('' or 0 for an option never saved), 'UPDATE' stores the values passed.
-- @w_login_user varchar
-- @w_action varchar
-- @w_validate varchar
-- @w_company varchar
-- @w_entity varchar
-- @w_ded varchar
-- @w_if varchar
-- @w_dep varchar
-- @w_group varchar
-- @w_name varchar
-- @w_trailer varchar
-- @w_net varchar
-- @w_pl varchar
-- @w_prov varchar
-- @w_gst varchar
-- @w_gst_credits varchar
-- @w_wht varchar
-- @w_super varchar
-- @w_clearing varchar
-- @w_dep_rec varchar
-- @w_sale_gain varchar
-- @w_sale_loss varchar
SELECT * FROM (SELECT @w_company AS w_company,
  ifnull(max(CASE WHEN po_name = 'w_entity' THEN po_value END), '') AS w_entity,
  ifnull(max(CASE WHEN po_name = 'w_ded' THEN po_value END), '') AS w_ded,
  ifnull(max(CASE WHEN po_name = 'w_if' THEN po_value END), '') AS w_if,
  ifnull(max(CASE WHEN po_name = 'w_dep' THEN po_value END), '') AS w_dep,
  ifnull(max(CASE WHEN po_name = 'w_group' THEN po_value END), '') AS w_group,
  ifnull(max(CASE WHEN po_name = 'w_name' THEN po_value END), '') AS w_name,
  ifnull(max(CASE WHEN po_name = 'w_trailer' THEN po_value END), '') AS w_trailer,
  ifnull(max(CASE WHEN po_name = 'w_net' THEN po_value END), '') AS w_net,
  ifnull(max(CASE WHEN po_name = 'w_pl' THEN po_value END), '') AS w_pl,
  ifnull(max(CASE WHEN po_name = 'w_prov' THEN po_value END), '') AS w_prov,
  ifnull(max(CASE WHEN po_name = 'w_gst' THEN po_value END), '') AS w_gst,
  ifnull(max(CASE WHEN po_name = 'w_gst_credits' THEN po_value END), '') AS w_gst_credits,
  ifnull(max(CASE WHEN po_name = 'w_wht' THEN po_value END), '') AS w_wht,
  ifnull(max(CASE WHEN po_name = 'w_super' THEN po_value END), '') AS w_super,
  ifnull(max(CASE WHEN po_name = 'w_clearing' THEN po_value END), '') AS w_clearing,
  ifnull(max(CASE WHEN po_name = 'w_dep_rec' THEN po_value END), '') AS w_dep_rec,
  ifnull(max(CASE WHEN po_name = 'w_sale_gain' THEN po_value END), '') AS w_sale_gain,
  ifnull(max(CASE WHEN po_name = 'w_sale_loss' THEN po_value END), '') AS w_sale_loss
FROM Processing_Options WHERE po_group = 'COMPANY' AND po_key = @w_company) WHERE @w_action = 'GET';
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
INSERT OR REPLACE INTO Processing_Options (po_group, po_key, po_name, po_value, po_act_user, po_act_date)
SELECT 'COMPANY', @w_company, 'w_entity', @w_entity, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_ded', @w_ded, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_if', @w_if, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_dep', @w_dep, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_group', @w_group, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_name', @w_name, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_trailer', @w_trailer, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_net', @w_net, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_pl', @w_pl, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_prov', @w_prov, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_gst', @w_gst, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_gst_credits', @w_gst_credits, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_wht', @w_wht, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_super', @w_super, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_clearing', @w_clearing, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_dep_rec', @w_dep_rec, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_sale_gain', @w_sale_gain, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'COMPANY', @w_company, 'w_sale_loss', @w_sale_loss, @w_login_user, @now WHERE @w_action = 'UPDATE';
