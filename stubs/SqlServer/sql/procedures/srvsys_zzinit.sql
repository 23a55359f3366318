-- Stand-in for the database procedure: the session data of user w_login_user after its login
-- (LoginInfoDataSet.LoginInfo; error 50000 for an unknown user): its e-mail address and security class
-- (fn_GetSecurityClass), the default document server (WP option w_default_dms), the records a search returns (MISC
-- option w_max, else 50), the time unit in minutes (MATTER option w_units, else 6), whether time is rounded rather
-- than truncated (MATTER option w_round) and whether all activities are shown (MATTER option w_show_all_activities).
-- @w_login_user varchar
SELECT 'User ' || @w_login_user || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Resources WHERE re_res_no = @w_login_user);
SELECT ifnull(re_email_address, '') AS w_email_address, dbo.fn_GetSecurityClass(@w_login_user) AS w_sec_class,
  ifnull((SELECT po_value FROM Processing_Options WHERE po_group = 'WP' AND po_key = '' AND po_name = 'w_default_dms'), '') AS w_default_dms,
  CAST(ifnull((SELECT nullif(po_value, '') FROM Processing_Options WHERE po_group = 'MISC' AND po_key = '' AND po_name = 'w_max'), 50) AS integer) AS w_session_max,
  CAST(ifnull((SELECT nullif(po_value, '') FROM Processing_Options WHERE po_group = 'MATTER' AND po_key = '' AND po_name = 'w_units'), 6) AS integer) AS w_time_unit,
  ifnull((SELECT po_value FROM Processing_Options WHERE po_group = 'MATTER' AND po_key = '' AND po_name = 'w_round'), 'N') AS w_trunc_flag,
  ifnull((SELECT po_value FROM Processing_Options WHERE po_group = 'MATTER' AND po_key = '' AND po_name = 'w_show_all_activities'), 'N') AS w_show_all_activities
FROM Resources WHERE re_res_no = @w_login_user;
