-- Stand-in for the database procedure: saves one client credential row (SqlHelper.UpdateRecords: p_ and each
-- column of the table as usp_rf_crd_GetById returns it; p_crd_id in and out). 'Add' inserts it and returns its
-- new crd_id; 'Modify' updates it if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_crd_id int OUTPUT
-- @p_crd_client_no varchar
-- @p_crd_description varchar = NULL
-- @p_crd_user_name varchar = NULL
-- @p_crd_password varchar = NULL
-- @p_crd_notes varchar = NULL
-- @p_crd_act_date datetime = NULL
-- @p_crd_act_user varchar = NULL
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The credential was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM ClientInfo_Credentials WHERE crd_id = @p_crd_id AND crd_act_date = @p_crd_act_date);
INSERT INTO ClientInfo_Credentials (crd_client_no, crd_description, crd_user_name, crd_password, crd_notes, crd_act_date, crd_act_user)
SELECT @p_crd_client_no, @p_crd_description, @p_crd_user_name, @p_crd_password, @p_crd_notes, @now, @p_crd_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_crd_id" WHERE @p_action = 'Add';
UPDATE ClientInfo_Credentials SET crd_client_no = @p_crd_client_no, crd_description = @p_crd_description, crd_user_name = @p_crd_user_name,
  crd_password = @p_crd_password, crd_notes = @p_crd_notes, crd_act_date = @now, crd_act_user = @p_crd_act_user
WHERE @p_action = 'Modify' AND crd_id = @p_crd_id;
