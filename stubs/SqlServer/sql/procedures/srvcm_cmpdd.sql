-- Stand-in for the database procedure: the deed statement (schedule of deeds held) of the clients numbered from
-- w_nof to w_not: each client's name and mailing address with each of its deeds, by client and packet number.
-- @w_nof varchar
-- @w_not varchar
SELECT c.cm_client_no, c.cm_init_name, c.cm_name, c.cm_salutatn, c.cm_mstreet_name1, c.cm_mstreet_name2, c.cm_msuburb, c.cm_mstate,
  c.cm_mpost_code, c.cm_mcountry, d.dr_RSN, d.dr_packet_no, d.dr_doc_type, d.dr_details, d.dr_doc_date, d.dr_date_rec, d.dr_storage,
  d.dr_status, d.dr_date_rel, d.dr_rel_to, d.dr_reference
FROM Deeds d JOIN Client c ON c.cm_client_no = d.dr_client
WHERE d.dr_client BETWEEN @w_nof AND @w_not
ORDER BY c.cm_client_no, d.dr_packet_no, d.dr_RSN;
