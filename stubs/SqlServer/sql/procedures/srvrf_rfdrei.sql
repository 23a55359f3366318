-- Stand-in for the database procedure: the entity that is the default contact of the requests of web user
-- w_client_id: the entity it acts for (Resources.re_client_no), else itself.
-- @w_client_id varchar
SELECT COALESCE(NULLIF((SELECT re_client_no FROM Resources WHERE upper(re_res_no) = upper(@w_client_id)), ''), @w_client_id);
