-- Stand-in for the database procedure: the deeds held for entity w_entity_no, of document type w_doc_type (''
-- for any), by reference; none unless client web user w_username acts for that entity or its client access
-- grants that entity's matters.
-- @w_entity_no varchar
-- @w_doc_type varchar
-- @w_username varchar
SELECT dr_RSN, dr_client, dr_doc_type, dr_reference, dr_details, dr_doc_date, dr_packet_no, dr_storage, dr_status, dr_date_rec, dr_matter
FROM Deeds
WHERE dr_client = @w_entity_no AND (COALESCE(@w_doc_type, '') = '' OR dr_doc_type = @w_doc_type)
  AND EXISTS (SELECT 1 FROM Resources LEFT JOIN Client_Access ON ca_entity_no = re_client_no
              WHERE re_res_no = @w_username AND (re_client_no = @w_entity_no OR (ca_filter_type = 'EN' AND ca_filter_entity_no = @w_entity_no)))
ORDER BY dr_reference, dr_RSN;
