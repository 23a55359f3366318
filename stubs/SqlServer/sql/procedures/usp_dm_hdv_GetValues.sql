-- Stand-in for the database procedure: the Hotdocs variables of a file's template (srvsys_get_mtm_template)
-- with the file's value of each (hdv_value: its attribute value of hdv_app_variable, amounts with two
-- decimals, dates as yyyy-mm-dd, entities by number).
-- @p_user varchar
-- @p_file_ind varchar
-- @p_file_no int
SELECT CASE @p_file_ind WHEN 'Q' THEN (SELECT nce_type FROM NewClient WHERE nce_enq_no = @p_file_no)
       ELSE (SELECT cma_work_typ FROM Matter WHERE cma_matter = @p_file_no) END AS "@template";
SELECT h.*,
  (SELECT CASE WHEN v.ma_amount IS NOT NULL AND upper(ifnull(v.caf_data_type, '')) IN ('ZA', 'ZN', 'ZAA', 'ZNA') THEN printf('%.2f', v.ma_amount)
               WHEN upper(ifnull(v.caf_data_type, '')) IN ('ZD', 'ZDA') THEN substr(v.ma_date, 1, 10)
               WHEN upper(ifnull(v.caf_data_type, '')) IN ('ZE', 'ZEA') THEN v.ma_entity
               ELSE v.ma_value END
   FROM VMatter_Att_Values v WHERE v.ma_file_ind = @p_file_ind AND v.ma_matter = @p_file_no AND v.ma_field_id = h.hdv_app_variable
   ORDER BY v.ma_ID LIMIT 1) AS hdv_value
FROM Hotdocs_Variables h WHERE h.hdv_template = @template ORDER BY h.hdv_variable, h.hdv_id;
