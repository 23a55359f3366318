-- Stand-in for the database procedure: a user's recent matters, most recent activity first (columns "Matter No",
-- "Matter Re", "Client Name", "Client", "Last Activity"): the matters they recorded costs on, with w_recent_only not
-- 'Y' also the open matters they are the lawyer of, and with w_include_workunit 'Y' the open matters of their work
-- unit (Resources.re_office). At most w_top.
-- @w_login_user varchar
-- @w_check_parameter varchar
-- @w_recent_only varchar
-- @w_include_workunit varchar
-- @w_top int
SELECT m.cma_matter AS "Matter No", m.cma_desc AS "Matter Re", c.cm_name AS "Client Name", m.cma_client AS "Client",
  (SELECT max(h.mc_date) FROM Cost_History h WHERE h.mc_matter = m.cma_matter AND h.mc_ppl = @w_login_user) AS "Last Activity"
FROM Matter m LEFT JOIN Client c ON c.cm_client_no = m.cma_client
WHERE EXISTS (SELECT 1 FROM Cost_History h WHERE h.mc_matter = m.cma_matter AND h.mc_ppl = @w_login_user)
   OR (@w_recent_only <> 'Y' AND m.cma_ppl = @w_login_user AND m.cma_date_cl IS NULL)
   OR (@w_include_workunit = 'Y' AND m.cma_date_cl IS NULL AND m.cma_office = (SELECT re_office FROM Resources WHERE re_res_no = @w_login_user))
ORDER BY "Last Activity" DESC, m.cma_matter
LIMIT CASE WHEN ifnull(@w_top, 0) > 0 THEN @w_top ELSE -1 END;
