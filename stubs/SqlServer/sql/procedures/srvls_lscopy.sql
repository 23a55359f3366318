-- Stand-in for the database procedure: copies the framework of case w_old_matter_no to case w_matter_no: its data
-- types, data values (with their related data) and case attributes, leaving those the new case already has (same
-- data type code, same data type and value, same field id). Error 50000 when either matter is not a case.
-- @w_login_user varchar
-- @w_matter_no int
-- @w_old_matter_no int
SELECT 'Matter ' || m || ' is not a case.' AS "@error"
FROM (SELECT @w_old_matter_no AS m UNION ALL SELECT @w_matter_no) WHERE NOT EXISTS (SELECT 1 FROM ls_MatterCases WHERE lcma_matter = m);
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
INSERT INTO ls_DataTypes (dt_data_type, dt_desc, dt_matter, dt_no_values, dt_remark, dt_act_date, dt_act_user)
SELECT s.dt_data_type, s.dt_desc, @w_matter_no, s.dt_no_values, s.dt_remark, @now, @w_login_user FROM ls_DataTypes s
WHERE s.dt_matter = @w_old_matter_no
  AND NOT EXISTS (SELECT 1 FROM ls_DataTypes d WHERE d.dt_matter = @w_matter_no AND d.dt_data_type = s.dt_data_type)
ORDER BY s.dt_id;
INSERT INTO ls_DataValues (dtv_data_type, dtv_matter, dtv_value, dtv_name, dtv_organisation, dtv_position, dtv_act_date, dtv_act_user)
SELECT s.dtv_data_type, @w_matter_no, s.dtv_value, s.dtv_name, s.dtv_organisation, s.dtv_position, @now, @w_login_user
FROM ls_DataValues s
WHERE s.dtv_matter = @w_old_matter_no AND NOT EXISTS (SELECT 1 FROM ls_DataValues d
  WHERE d.dtv_matter = @w_matter_no AND d.dtv_data_type = s.dtv_data_type AND d.dtv_value = s.dtv_value)
ORDER BY s.dtv_id;
INSERT INTO ls_RelatedData (rdv_child, rdv_data_type, rdv_matter, rdv_parent, rdv_reason, rdv_reason_oth, rdv_act_date, rdv_act_user)
SELECT nc.dtv_id, r.rdv_data_type, @w_matter_no, np.dtv_id, r.rdv_reason, r.rdv_reason_oth, @now, @w_login_user
FROM ls_RelatedData r
JOIN ls_DataValues op ON op.dtv_id = r.rdv_parent JOIN ls_DataValues oc ON oc.dtv_id = r.rdv_child
JOIN ls_DataValues np ON np.dtv_matter = @w_matter_no AND np.dtv_data_type = op.dtv_data_type AND np.dtv_value = op.dtv_value
JOIN ls_DataValues nc ON nc.dtv_matter = @w_matter_no AND nc.dtv_data_type = oc.dtv_data_type AND nc.dtv_value = oc.dtv_value
WHERE r.rdv_matter = @w_old_matter_no
  AND NOT EXISTS (SELECT 1 FROM ls_RelatedData d WHERE d.rdv_parent = np.dtv_id AND d.rdv_child = nc.dtv_id)
ORDER BY r.rdv_id;
INSERT INTO ls_CaseAttributes (lcaf_data_type, lcaf_desc, lcaf_disp_seq, lcaf_field_id, lcaf_help_text, lcaf_mandatory, lcaf_matter,
  lcaf_remarks7, lcaf_act_date, lcaf_act_user)
SELECT s.lcaf_data_type, s.lcaf_desc, s.lcaf_disp_seq, s.lcaf_field_id, s.lcaf_help_text, s.lcaf_mandatory, @w_matter_no,
  s.lcaf_remarks7, @now, @w_login_user
FROM ls_CaseAttributes s
WHERE s.lcaf_matter = @w_old_matter_no
  AND NOT EXISTS (SELECT 1 FROM ls_CaseAttributes d WHERE d.lcaf_matter = @w_matter_no AND d.lcaf_field_id = s.lcaf_field_id)
ORDER BY s.lcaf_id;
