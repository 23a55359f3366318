-- Stand-in for the database procedure: witness maintenance of a folio after it is saved. The folio's witnesses
-- (attribute indexes on field 'WI' of data type 'EN') are built again from the entity names indexed on it as
-- authors ('FA'), addressees ('AA') and parties to an agreement ('PA'), each once; w_action 'Delete' only removes them.
-- @w_matter int
-- @w_folio_no int
-- @w_action varchar
-- @w_login_user varchar
DELETE FROM ls_AttributeIndexes WHERE dai_matter = @w_matter AND dai_folio_no = @w_folio_no AND dai_field_id = 'WI';
INSERT INTO ls_AttributeIndexes (dai_matter, dai_folio_no, dai_field_id, dai_data_type, dai_dv_id, dai_act_date, dai_act_user)
SELECT @w_matter, @w_folio_no, 'WI', 'EN', dai_dv_id, strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @w_login_user
FROM ls_AttributeIndexes
WHERE dai_matter = @w_matter AND dai_folio_no = @w_folio_no AND dai_field_id IN ('FA', 'AA', 'PA') AND dai_data_type = 'EN'
  AND @w_action <> 'Delete'
GROUP BY dai_dv_id ORDER BY min(dai_id);
