-- Stand-in for the database procedure: evaluates a directive for a file: the file's attribute value of that
-- field id, else the column of that name of the matter (cma_*) or of its client (cm_client_no, cm_name) or of
-- the enquiry (nce_*). One row: the missing fields (the directive when it has no value) and the value.
-- @p_user varchar
-- @p_directive varchar
-- @p_file_ind varchar
-- @p_file_no int
-- @p_write_to varchar
-- @p_selected_address int
-- @p_packet_no varchar
-- @p_data_option varchar
-- @p_folio_no int
SELECT coalesce(
  (SELECT CASE WHEN v.ma_amount IS NOT NULL AND upper(ifnull(v.caf_data_type, '')) IN ('ZA', 'ZN', 'ZAA', 'ZNA') THEN printf('%.2f', v.ma_amount)
               WHEN upper(ifnull(v.caf_data_type, '')) IN ('ZD', 'ZDA') THEN substr(v.ma_date, 1, 10)
               WHEN upper(ifnull(v.caf_data_type, '')) IN ('ZE', 'ZEA') THEN v.ma_entity ELSE v.ma_value END
   FROM VMatter_Att_Values v WHERE v.ma_file_ind = @p_file_ind AND v.ma_matter = @p_file_no AND upper(v.ma_field_id) = upper(@p_directive)
   ORDER BY v.ma_ID LIMIT 1),
  (SELECT CASE lower(@p_directive) WHEN 'cma_matter' THEN m.cma_matter WHEN 'cma_desc' THEN m.cma_desc WHEN 'cma_client' THEN m.cma_client
     WHEN 'cma_work_typ' THEN m.cma_work_typ WHEN 'cma_partner' THEN m.cma_partner WHEN 'cma_paralegal' THEN m.cma_paralegal
     WHEN 'cma_status' THEN m.cma_status WHEN 'cma_client_ref' THEN m.cma_client_ref WHEN 'cma_office' THEN m.cma_office
     WHEN 'cma_date_op' THEN substr(m.cma_date_op, 1, 10) WHEN 'cm_client_no' THEN c.cm_client_no WHEN 'cm_name' THEN c.cm_name END
   FROM Matter m LEFT JOIN Client c ON c.cm_client_no = m.cma_client WHERE @p_file_ind = 'M' AND m.cma_matter = @p_file_no),
  (SELECT CASE lower(@p_directive) WHEN 'nce_enq_no' THEN n.nce_enq_no WHEN 'nce_surname' THEN n.nce_surname
     WHEN 'nce_first_names' THEN n.nce_first_names WHEN 'nce_details' THEN n.nce_details WHEN 'nce_client' THEN n.nce_client
     WHEN 'cm_name' THEN n.w_client_name END
   FROM VNew_Client_Enquiry n WHERE @p_file_ind = 'Q' AND n.nce_enq_no = @p_file_no)) AS "@value";
SELECT CASE WHEN @value IS NULL THEN @p_directive ELSE '' END AS missing_fields, ifnull(CAST(@value AS varchar), '') AS output_string;
