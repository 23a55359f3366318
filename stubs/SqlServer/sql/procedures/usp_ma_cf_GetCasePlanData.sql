-- Stand-in for the database procedure: the case plan of a matter: each entry of the framework of its
-- template (its work type) with the matter's values of its display and update variables (attribute values),
-- whether its event or task is done in the matter's checklist, and the matter's latest action on it.
-- @p_matter int
-- @p_act_user varchar
SELECT f.*,
  (SELECT ma_value FROM Matter_Att_Values WHERE ma_file_ind = 'M' AND ma_matter = m.cma_matter AND ma_field_id = f.cf_display_var1 LIMIT 1) AS display_value1,
  (SELECT ma_value FROM Matter_Att_Values WHERE ma_file_ind = 'M' AND ma_matter = m.cma_matter AND ma_field_id = f.cf_display_var2 LIMIT 1) AS display_value2,
  (SELECT ma_value FROM Matter_Att_Values WHERE ma_file_ind = 'M' AND ma_matter = m.cma_matter AND ma_field_id = f.cf_update_var1 LIMIT 1) AS update_value1,
  (SELECT ma_value FROM Matter_Att_Values WHERE ma_file_ind = 'M' AND ma_matter = m.cma_matter AND ma_field_id = f.cf_update_var2 LIMIT 1) AS update_value2,
  CASE WHEN EXISTS (SELECT 1 FROM Matter_Check_List c WHERE c.mcl_file_ind = 'M' AND c.mcl_matter = m.cma_matter AND c.mcl_type = f.cf_template
                    AND c.mcl_done = 'Y' AND ((f.cf_type = 'E' AND c.mcl_event = f.cf_details_code)
                                              OR (f.cf_type = 'T' AND c.mcl_event = f.cf_sub_type AND c.mcl_task = f.cf_details_code)))
       THEN 'Y' ELSE 'N' END AS done,
  a.cp_id, a.cp_option, a.cp_action_value, a.cp_outcome_comment, a.cp_act_date, a.cp_act_user
FROM Matter m JOIN Framework f ON f.cf_template = m.cma_work_typ
LEFT JOIN Action a ON a.cp_id = (SELECT max(cp_id) FROM Action WHERE cp_matter_no = m.cma_matter AND cp_type = f.cf_type
                                 AND ifnull(cp_sub_type, '') = ifnull(f.cf_sub_type, '') AND cp_details_code = f.cf_details_code)
WHERE m.cma_matter = @p_matter
ORDER BY f.cf_type, f.cf_sub_type, f.cf_details_code, f.cf_id;
