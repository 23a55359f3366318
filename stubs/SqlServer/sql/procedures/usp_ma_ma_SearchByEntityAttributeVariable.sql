-- Stand-in for the database procedure: the value of an entity's attribute reached through a matter: the
-- entity is the matter's value of the entity attribute p_entityattribute_field_id, the value is that entity's
-- (file 'C', its cm_ID) value of P_attributevariable_field_id.
-- @p_ma_file_no int
-- @p_entityattribute_field_id varchar
-- @P_attributevariable_field_id varchar
SELECT v.ma_value FROM Matter_Att_Values m
JOIN Client c ON c.cm_client_no = m.ma_entity
JOIN Matter_Att_Values v ON v.ma_file_ind = 'C' AND v.ma_matter = c.cm_ID AND v.ma_field_id = @P_attributevariable_field_id
WHERE m.ma_file_ind = 'M' AND m.ma_matter = @p_ma_file_no AND m.ma_field_id = @p_entityattribute_field_id
ORDER BY m.ma_ID, v.ma_ID;
