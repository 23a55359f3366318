-- Stand-in for the database procedure: saves one template client. 'Add' inserts it for template p_prc_pre_id
-- (error 50000 for an unknown template) and returns its new p_prc_id; 'Modify' updates client p_prc_id if its
-- action date is still the one read (error 50000 if not). Both set the action date to now.
-- @p_action varchar
-- @p_prc_id int OUTPUT
-- @p_prc_pre_id int
-- @p_prc_description varchar
-- @p_prc_type varchar
-- @p_prc_party_type varchar
-- @p_prc_number varchar
-- @p_prc_act_user varchar
-- @p_prc_act_date datetime
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Document template ' || @p_prc_pre_id || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Precedent_Reg WHERE pre_ID = @p_prc_pre_id);
SELECT 'The document template client was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Precedent_Reg_Client WHERE prc_id = @p_prc_id AND prc_act_date = @p_prc_act_date);
INSERT INTO Precedent_Reg_Client (prc_pre_id, prc_description, prc_type, prc_party_type, prc_number, prc_act_date, prc_act_user)
SELECT @p_prc_pre_id, @p_prc_description, @p_prc_type, @p_prc_party_type, @p_prc_number, @now, @p_prc_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_prc_id" WHERE @p_action = 'Add';
UPDATE Precedent_Reg_Client SET prc_pre_id = @p_prc_pre_id, prc_description = @p_prc_description, prc_type = @p_prc_type,
  prc_party_type = @p_prc_party_type, prc_number = @p_prc_number, prc_act_date = @now, prc_act_user = @p_prc_act_user
WHERE @p_action = 'Modify' AND prc_id = @p_prc_id;
