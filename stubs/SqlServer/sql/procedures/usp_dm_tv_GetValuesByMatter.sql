-- Stand-in for the database procedure: the matter summary. For each visible template view of the matter's
-- template (its work type) or of the firm-wide template ZZZZ, shown to the system type (tv_system_types
-- empty or naming it), the label and the matter's value of the variable: its attribute value of that field
-- id (amounts with two decimals, thousands separated when p_currency_format), else none.
-- @p_cma_matter int
-- @p_user varchar
-- @p_system_type varchar
-- @p_currency_format bit = 0
SELECT tv.tv_group, tv.tv_label, tv.tv_seq, tv.tv_variable,
  (SELECT CASE WHEN upper(ifnull(a.caf_data_type, '')) IN ('ZA', 'ZN', 'ZAA', 'ZNA') AND v.ma_amount IS NOT NULL
               THEN CASE WHEN @p_currency_format THEN printf('%,d', CAST(v.ma_amount AS INTEGER)) || substr(printf('%.2f', v.ma_amount), -3)
                    ELSE printf('%.2f', v.ma_amount) END
               WHEN upper(ifnull(a.caf_data_type, '')) IN ('ZE', 'ZEA') THEN v.ma_entity
               WHEN upper(ifnull(a.caf_data_type, '')) IN ('ZD', 'ZDA') THEN substr(v.ma_date, 1, 10)
               ELSE v.ma_value END
   FROM Matter_Att_Values v LEFT JOIN Work_Attribute a ON a.caf_ID = v.ma_caf_ID
   WHERE v.ma_file_ind = 'M' AND v.ma_matter = m.cma_matter AND v.ma_field_id = tv.tv_variable ORDER BY v.ma_ID LIMIT 1) AS tv_value
FROM Matter m JOIN Template_View tv ON tv.tv_template IN (m.cma_work_typ, 'ZZZZ')
WHERE m.cma_matter = @p_cma_matter AND ifnull(tv.tv_hidden, '') <> 'Y'
  AND (ifnull(tv.tv_system_types, '') = '' OR instr(tv.tv_system_types, @p_system_type) > 0)
ORDER BY tv.tv_group, tv.tv_seq, tv.tv_id;
