-- Stand-in for the database procedure: the word processing and document options (GetWPProcessingOptions), kept in
-- Processing_Options (one row per option, group WP). w_action 'GET' returns them as one row ('' or 0 for an option
-- never saved), 'UPDATE' stores the values passed.
-- @w_login_user varchar
-- @w_action varchar
-- @w_precd varchar
-- @w_userd varchar
-- @w_macro varchar
-- @w_open_macro varchar
-- @w_help varchar
-- @w_save_name varchar
-- @w_archive varchar
-- @w_document_store varchar
-- @w_default_dms varchar
-- @w_hotdocs_program varchar
-- @w_hotdocs_templates varchar
-- @w_hotdocs_answer_files varchar
-- @w_job_scheduler varchar
SELECT * FROM (SELECT ifnull(max(CASE WHEN po_name = 'w_precd' THEN po_value END), '') AS w_precd,
  ifnull(max(CASE WHEN po_name = 'w_userd' THEN po_value END), '') AS w_userd,
  ifnull(max(CASE WHEN po_name = 'w_macro' THEN po_value END), '') AS w_macro,
  ifnull(max(CASE WHEN po_name = 'w_open_macro' THEN po_value END), '') AS w_open_macro,
  ifnull(max(CASE WHEN po_name = 'w_help' THEN po_value END), '') AS w_help,
  ifnull(max(CASE WHEN po_name = 'w_save_name' THEN po_value END), '') AS w_save_name,
  ifnull(max(CASE WHEN po_name = 'w_archive' THEN po_value END), '') AS w_archive,
  ifnull(max(CASE WHEN po_name = 'w_document_store' THEN po_value END), '') AS w_document_store,
  ifnull(max(CASE WHEN po_name = 'w_default_dms' THEN po_value END), '') AS w_default_dms,
  ifnull(max(CASE WHEN po_name = 'w_hotdocs_program' THEN po_value END), '') AS w_hotdocs_program,
  ifnull(max(CASE WHEN po_name = 'w_hotdocs_templates' THEN po_value END), '') AS w_hotdocs_templates,
  ifnull(max(CASE WHEN po_name = 'w_hotdocs_answer_files' THEN po_value END), '') AS w_hotdocs_answer_files,
  ifnull(max(CASE WHEN po_name = 'w_job_scheduler' THEN po_value END), '') AS w_job_scheduler
FROM Processing_Options WHERE po_group = 'WP' AND po_key = '') WHERE @w_action = 'GET';
SELECT strftime('%Y-%m-%d %H:%M:', 'now', 'localtime') || substr(strftime('%f', 'now', 'localtime'), 1, 5) || '0' AS "@now";
INSERT OR REPLACE INTO Processing_Options (po_group, po_key, po_name, po_value, po_act_user, po_act_date)
SELECT 'WP', '', 'w_precd', @w_precd, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'WP', '', 'w_userd', @w_userd, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'WP', '', 'w_macro', @w_macro, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'WP', '', 'w_open_macro', @w_open_macro, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'WP', '', 'w_help', @w_help, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'WP', '', 'w_save_name', @w_save_name, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'WP', '', 'w_archive', @w_archive, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'WP', '', 'w_document_store', @w_document_store, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'WP', '', 'w_default_dms', @w_default_dms, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'WP', '', 'w_hotdocs_program', @w_hotdocs_program, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'WP', '', 'w_hotdocs_templates', @w_hotdocs_templates, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'WP', '', 'w_hotdocs_answer_files', @w_hotdocs_answer_files, @w_login_user, @now WHERE @w_action = 'UPDATE'
UNION ALL SELECT 'WP', '', 'w_job_scheduler', @w_job_scheduler, @w_login_user, @now WHERE @w_action = 'UPDATE';
