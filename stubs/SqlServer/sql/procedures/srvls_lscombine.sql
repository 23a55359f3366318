-- Stand-in for the database procedure: combines a matter's data values of data type w_data_type: the ones in the
-- comma-separated list w_old_list are replaced by w_new_id wherever they are used (attribute indexes, once per folio
-- and field; related data) and then deleted. Error 50000 when w_new_id is not a data value of that matter and type.
-- @w_matter int
-- @w_data_type varchar
-- @w_old_list varchar
-- @w_new_id int
-- @w_login_user varchar
SELECT 'Data value ' || @w_new_id || ' was not found.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_DataValues WHERE dtv_id = @w_new_id AND dtv_matter = @w_matter AND dtv_data_type = @w_data_type);
SELECT ',' || @w_old_list || ',' AS "@w_old", strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
UPDATE ls_AttributeIndexes SET dai_dv_id = @w_new_id, dai_act_date = @now, dai_act_user = @w_login_user
WHERE dai_matter = @w_matter AND dai_data_type = @w_data_type AND instr(@w_old, ',' || dai_dv_id || ',') > 0;
DELETE FROM ls_AttributeIndexes
WHERE dai_matter = @w_matter AND dai_data_type = @w_data_type AND dai_dv_id = @w_new_id
  AND dai_id > (SELECT min(b.dai_id) FROM ls_AttributeIndexes b WHERE b.dai_matter = ls_AttributeIndexes.dai_matter
    AND b.dai_folio_no = ls_AttributeIndexes.dai_folio_no AND b.dai_field_id = ls_AttributeIndexes.dai_field_id
    AND b.dai_data_type = ls_AttributeIndexes.dai_data_type AND b.dai_dv_id = @w_new_id);
UPDATE ls_RelatedData SET rdv_parent = @w_new_id, rdv_act_date = @now, rdv_act_user = @w_login_user
WHERE rdv_matter = @w_matter AND instr(@w_old, ',' || rdv_parent || ',') > 0;
UPDATE ls_RelatedData SET rdv_child = @w_new_id, rdv_act_date = @now, rdv_act_user = @w_login_user
WHERE rdv_matter = @w_matter AND instr(@w_old, ',' || rdv_child || ',') > 0;
DELETE FROM ls_DataValues
WHERE dtv_matter = @w_matter AND dtv_data_type = @w_data_type AND dtv_id <> @w_new_id AND instr(@w_old, ',' || dtv_id || ',') > 0;
