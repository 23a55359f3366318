-- Stand-in for the database procedure: saves one branded template variant (SqlHelper.UpdateRecords: p_ and
-- each column of the table as usp_rm_prb_GetDetailsById returns it, p_prb_id in and out). 'Add' inserts it
-- for template prb_pre_id (error 50000 for an unknown template; a second variant of one brand fails as a
-- duplicate key) and returns its new prb_id; 'Modify' updates it if its action date is still the one read
-- (error 50000 if not).
-- @p_action varchar
-- @p_prb_id int OUTPUT
-- @p_prb_pre_id int
-- @p_prb_brand varchar
-- @p_prb_desc varchar = NULL
-- @p_prb_doc_full_name varchar = NULL
-- @p_prb_act_date datetime = NULL
-- @p_prb_act_user varchar = NULL
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'Document template ' || @p_prb_pre_id || ' does not exist.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Precedent_Reg WHERE pre_ID = @p_prb_pre_id);
SELECT 'The branded document template was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM Precedent_Reg_Brand WHERE prb_id = @p_prb_id AND prb_act_date = @p_prb_act_date);
INSERT INTO Precedent_Reg_Brand (prb_pre_id, prb_brand, prb_desc, prb_doc_full_name, prb_act_date, prb_act_user)
SELECT @p_prb_pre_id, @p_prb_brand, @p_prb_desc, @p_prb_doc_full_name, @now, @p_prb_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_prb_id" WHERE @p_action = 'Add';
UPDATE Precedent_Reg_Brand SET prb_pre_id = @p_prb_pre_id, prb_brand = @p_prb_brand, prb_desc = @p_prb_desc, prb_doc_full_name = @p_prb_doc_full_name,
  prb_act_date = @now, prb_act_user = @p_prb_act_user
WHERE @p_action = 'Modify' AND prb_id = @p_prb_id;
