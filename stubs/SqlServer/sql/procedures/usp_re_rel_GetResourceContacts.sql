-- Stand-in for the database procedure: the client contacts (ResList) of resource p_rel_res_no as entities (Client
-- rows, EntitySearchDataSet.Clients) with the contact type, by name, at most p_max_records of them.
-- @p_rel_res_no varchar
-- @p_max_records int
SELECT c.*, r.rel_id, r.rel_contact_type FROM ResList r JOIN Client c ON c.cm_client_no = r.rel_client_no
WHERE r.rel_res_no = @p_rel_res_no ORDER BY c.cm_name, c.cm_client_no LIMIT @p_max_records;
