-- Stand-in for the database procedure: saves one attribute index. p_action 'Added' inserts it, 'Modified'
-- updates it if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_dai_id int
-- @p_dai_data_type varchar(2)
-- @p_dai_dv_id int
-- @p_dai_field_id varchar(2)
-- @p_dai_folio_no int
-- @p_dai_matter int
-- @p_dai_act_date datetime
-- @p_dai_act_user varchar
SELECT 'The attribute index was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM ls_AttributeIndexes WHERE dai_id = @p_dai_id AND dai_act_date = @p_dai_act_date) AND @p_action = 'Modified';
INSERT INTO ls_AttributeIndexes (dai_data_type, dai_dv_id, dai_field_id, dai_folio_no, dai_matter, dai_act_date, dai_act_user)
SELECT @p_dai_data_type, @p_dai_dv_id, @p_dai_field_id, @p_dai_folio_no, @p_dai_matter, strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), @p_dai_act_user
WHERE @p_action = 'Added';
UPDATE ls_AttributeIndexes SET dai_data_type = @p_dai_data_type, dai_dv_id = @p_dai_dv_id, dai_field_id = @p_dai_field_id,
  dai_folio_no = @p_dai_folio_no, dai_matter = @p_dai_matter, dai_act_date = strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime'), dai_act_user = @p_dai_act_user
WHERE @p_action = 'Modified' AND dai_id = @p_dai_id;
