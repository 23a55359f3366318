-- Stand-in for the database procedure: saves one template attribute. 'Add' inserts it for template
-- p_pra_pre_id (error 50000 for an unknown template); 'Modify' updates attribute p_pra_id if its action date is
-- still the one read (error 50000 if not). Both set the action date to now.
-- @p_action varchar
-- @p_pra_id int
-- @p_pra_pre_id int
-- @p_pra_field_id varchar
-- @p_pra_form_fields varchar
-- @p_pra_import varchar
-- @p_pra_export varchar
-- @p_pra_prc_id int
-- @p_pra_act_date datetime
-- @p_pra_act_user varchar
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Document template ' || @p_pra_pre_id || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Precedent_Reg WHERE pre_ID = @p_pra_pre_id);
SELECT 'The document template attribute was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Precedent_Reg_Attributes WHERE pra_id = @p_pra_id AND pra_act_date = @p_pra_act_date);
INSERT INTO Precedent_Reg_Attributes (pra_pre_id, pra_field_id, pra_form_fields, pra_import, pra_export, pra_prc_id, pra_act_date, pra_act_user)
SELECT @p_pra_pre_id, @p_pra_field_id, @p_pra_form_fields, @p_pra_import, @p_pra_export, @p_pra_prc_id, @now, @p_pra_act_user WHERE @p_action = 'Add';
UPDATE Precedent_Reg_Attributes SET pra_pre_id = @p_pra_pre_id, pra_field_id = @p_pra_field_id, pra_form_fields = @p_pra_form_fields,
  pra_import = @p_pra_import, pra_export = @p_pra_export, pra_prc_id = @p_pra_prc_id, pra_act_date = @now, pra_act_user = @p_pra_act_user
WHERE @p_action = 'Modify' AND pra_id = @p_pra_id;
