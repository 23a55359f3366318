-- Stand-in for the database procedure: the matters client web user w_username sees, by number: w_set the client
-- access record (ca_id) whose grant they come from, 0 or '' for all; w_filter_entity_no their client ('' for
-- any; w_filter_type CL or EN says whose matters those are, the same rows either way), w_work_type their work
-- type ('' for any), w_event one of their folios' events ('' for any).
-- @w_set varchar
-- @w_filter_type varchar
-- @w_filter_entity_no varchar
-- @w_work_type varchar
-- @w_event varchar
-- @w_username varchar
SELECT cma_matter AS Matter_No, cma_desc AS Description, cma_client AS Client_No, cm_name AS Client, cma_work_typ AS Work_Type, cma_date_op AS Opened, cma_date_cl AS Closed
FROM CWA_Resource_Matters JOIN Matter ON cma_matter = cw_matter LEFT JOIN Client ON cm_client_no = cma_client
WHERE cw_res_no = @w_username
  AND (COALESCE(@w_set, '') IN ('', '0') OR EXISTS (SELECT 1 FROM Client_Access WHERE ca_id = @w_set
       AND cma_client = CASE WHEN ca_filter_type = 'EN' THEN ca_filter_entity_no ELSE ca_entity_no END
       AND (COALESCE(ca_work_type_list, '') = '' OR instr(',' || replace(ca_work_type_list, ' ', '') || ',', ',' || cma_work_typ || ',') > 0)))
  AND (COALESCE(@w_filter_entity_no, '') = '' OR cma_client = @w_filter_entity_no)
  AND (COALESCE(@w_work_type, '') = '' OR cma_work_typ = @w_work_type)
  AND (COALESCE(@w_event, '') = '' OR EXISTS (SELECT 1 FROM Matter_Folios WHERE mfo_matter = cma_matter AND mfo_event = @w_event))
ORDER BY cma_matter;
