-- Stand-in for the database procedure: the web-access control record of entity p_cmc_client_no: whether it has
-- a web login (the resource of its number, as usp_cm_cmc_UpdatePassword and srvsys_clogin use it), the login's
-- e-mail address and password expiry, its client-access settings (Client_Access) and its last web login. No row
-- for an unknown entity.
-- @p_cmc_client_no varchar
SELECT c.cm_client_no AS cmc_client_no, c.cm_init_name, CASE WHEN r.re_res_no IS NULL THEN 'N' ELSE 'Y' END AS cmc_web_login,
  r.re_email_address AS cmc_email_address, r.re_password_expiry AS cmc_password_expiry,
  a.ca_filter_type, a.ca_filter_entity_no, a.ca_work_type_list, l.lh_date AS cmc_last_login
FROM Client c LEFT JOIN Resources r ON r.re_res_no = c.cm_client_no LEFT JOIN Client_Access a ON a.ca_entity_no = c.cm_client_no
LEFT JOIN LoginHistory l ON l.lh_userid = c.cm_client_no AND l.lh_login_system = 'WEB' AND NOT EXISTS (SELECT 1 FROM LoginHistory n
  WHERE n.lh_userid = l.lh_userid AND n.lh_login_system = 'WEB' AND n.lh_date > l.lh_date)
WHERE c.cm_client_no = @p_cmc_client_no ORDER BY a.ca_id;
