-- Stand-in for the database procedure: the marketing options (GetMarketingOptions), kept in Processing_Options
-- (one row per option, group MARKETING). w_action 'GET' returns them as one row ('' or 0 for an option never
-- saved), 'UPDATE' stores the values passed.
-- @w_login_user varchar
-- @w_action varchar
-- @w_market_wt varchar
SELECT * FROM (SELECT ifnull(max(CASE WHEN po_name = 'w_market_wt' THEN po_value END), '') AS w_market_wt
FROM Processing_Options WHERE po_group = 'MARKETING' AND po_key = '') WHERE @w_action = 'GET';
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
INSERT OR REPLACE INTO Processing_Options (po_group, po_key, po_name, po_value, po_act_user, po_act_date)
SELECT 'MARKETING', '', 'w_market_wt', @w_market_wt, @w_login_user, @now WHERE @w_action = 'UPDATE';
