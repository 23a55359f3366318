-- Stand-in for the database procedure: the payroll processing options (GetPayrollParameters), kept in
-- Processing_Options (one row per option, group PAYROLL). w_action 'GET' returns them as one row ('' or 0 for an
-- option never saved), 'UPDATE' stores the values passed.
-- @w_login_user varchar
-- @w_action varchar
-- @w_minu varchar
-- @w_maxu varchar
-- @w_pay_level varchar
-- @w_ybd_date_pp varchar
-- @w_authorised_by varchar
-- @w_contact_name varchar
-- @w_ampd varchar
-- @w_accrue_leave varchar
-- @w_payroll_session_sliding_timeout varchar
-- @w_payroll_session_absolute_timeout varchar
SELECT * FROM (SELECT ifnull(max(CASE WHEN po_name = 'w_minu' THEN po_value END), '') AS w_minu,
  ifnull(max(CASE WHEN po_name = 'w_maxu' THEN po_value END), '') AS w_maxu,
  ifnull(max(CASE WHEN po_name = 'w_pay_level' THEN po_value END), '') AS w_pay_level,
  ifnull(max(CASE WHEN po_name = 'w_ybd_date_pp' THEN po_value END), '') AS w_ybd_date_pp,
  ifnull(max(CASE WHEN po_name = 'w_authorised_by' THEN po_value END), '') AS w_authorised_by,
  ifnull(max(CASE WHEN po_name = 'w_contact_name' THEN po_value END), '') AS w_contact_name,
  ifnull(max(CASE WHEN po_name = 'w_ampd' THEN po_value END), '') AS w_ampd,
  ifnull(max(CASE WHEN po_name = 'w_accrue_leave' THEN po_value END), '') AS w_accrue_leave,
  ifnull(max(CASE WHEN po_name = 'w_payroll_session_sliding_timeout' THEN po_value END), '') AS w_payroll_session_sliding_timeout,
  ifnull(max(CASE WHEN po_name = 'w_payroll_session_absolute_timeout' THEN po_value END), '') AS w_payroll_session_absolute_timeout
FROM Processing_Options WHERE po_group = 'PAYROLL' AND po_key = '') WHERE @w_action = 'GET';
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
INSERT OR REPLACE INTO Processing_Options (po_group, po_key, po_name, po_value, po_act_user, po_act_date)
SELECT 'PAYROLL', '', 'w_minu', @w_minu, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'PAYROLL', '', 'w_maxu', @w_maxu, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'PAYROLL', '', 'w_pay_level', @w_pay_level, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'PAYROLL', '', 'w_ybd_date_pp', @w_ybd_date_pp, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'PAYROLL', '', 'w_authorised_by', @w_authorised_by, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'PAYROLL', '', 'w_contact_name', @w_contact_name, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'PAYROLL', '', 'w_ampd', @w_ampd, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'PAYROLL', '', 'w_accrue_leave', @w_accrue_leave, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'PAYROLL', '', 'w_payroll_session_sliding_timeout', @w_payroll_session_sliding_timeout, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'PAYROLL', '', 'w_payroll_session_absolute_timeout', @w_payroll_session_absolute_timeout, @w_login_user, @now WHERE @w_action = 'UPDATE';
