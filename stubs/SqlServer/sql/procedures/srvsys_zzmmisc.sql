-- Stand-in for the database procedure: the miscellaneous options (GetMISCProcessingOptions), kept in
-- Processing_Options (one row per option, group MISC). w_action 'GET' returns them as one row ('' or 0 for an
-- option never saved), 'UPDATE' stores the values passed.
-- @w_login_user varchar
-- @w_action varchar
-- @w_office varchar
-- @w_max varchar
-- @w_sec_levels varchar
-- @w_tapi_device varchar
-- @w_tapi_pre_ph_no varchar
-- @w_tapi_post_ph_no varchar
-- @w_background varchar
SELECT * FROM (SELECT ifnull(max(CASE WHEN po_name = 'w_office' THEN po_value END), '') AS w_office,
  ifnull(max(CASE WHEN po_name = 'w_max' THEN po_value END), '') AS w_max,
  ifnull(max(CASE WHEN po_name = 'w_sec_levels' THEN po_value END), '') AS w_sec_levels,
  ifnull(max(CASE WHEN po_name = 'w_tapi_device' THEN po_value END), '') AS w_tapi_device,
  ifnull(max(CASE WHEN po_name = 'w_tapi_pre_ph_no' THEN po_value END), '') AS w_tapi_pre_ph_no,
  ifnull(max(CASE WHEN po_name = 'w_tapi_post_ph_no' THEN po_value END), '') AS w_tapi_post_ph_no,
  ifnull(max(CASE WHEN po_name = 'w_background' THEN po_value END), '') AS w_background
FROM Processing_Options WHERE po_group = 'MISC' AND po_key = '') WHERE @w_action = 'GET';
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
INSERT OR REPLACE INTO Processing_Options (po_group, po_key, po_name, po_value, po_act_user, po_act_date)
SELECT 'MISC', '', 'w_office', @w_office, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MISC', '', 'w_max', @w_max, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MISC', '', 'w_sec_levels', @w_sec_levels, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MISC', '', 'w_tapi_device', @w_tapi_device, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MISC', '', 'w_tapi_pre_ph_no', @w_tapi_pre_ph_no, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MISC', '', 'w_tapi_post_ph_no', @w_tapi_post_ph_no, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'MISC', '', 'w_background', @w_background, @w_login_user, @now WHERE @w_action = 'UPDATE';
