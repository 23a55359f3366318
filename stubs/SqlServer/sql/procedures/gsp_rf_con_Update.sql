-- Stand-in for the database procedure: saves one client connection row (SqlHelper.UpdateRecords: p_ and each
-- column of the table as usp_rf_con_GetById returns it; p_con_id in and out). 'Add' inserts it and returns its
-- new con_id; 'Modify' updates it if its action date is still the one read (error 50000 if not).
-- @p_action varchar
-- @p_con_id int OUTPUT
-- @p_con_client_no varchar
-- @p_con_description varchar = NULL
-- @p_con_type varchar = NULL
-- @p_con_address varchar = NULL
-- @p_con_notes varchar = NULL
-- @p_con_act_date datetime = NULL
-- @p_con_act_user varchar = NULL
SELECT strftime('%Y-%m-%d %H:%M:%S.000', 'now', 'localtime') AS "@now";
SELECT 'The connection was changed or deleted by another user.' AS "@error"
WHERE @p_action = 'Modify' AND NOT EXISTS (SELECT 1 FROM ClientInfo_Connections WHERE con_id = @p_con_id AND con_act_date = @p_con_act_date);
INSERT INTO ClientInfo_Connections (con_client_no, con_description, con_type, con_address, con_notes, con_act_date, con_act_user)
SELECT @p_con_client_no, @p_con_description, @p_con_type, @p_con_address, @p_con_notes, @now, @p_con_act_user WHERE @p_action = 'Add';
SELECT last_insert_rowid() AS "@p_con_id" WHERE @p_action = 'Add';
UPDATE ClientInfo_Connections SET con_client_no = @p_con_client_no, con_description = @p_con_description, con_type = @p_con_type,
  con_address = @p_con_address, con_notes = @p_con_notes, con_act_date = @now, con_act_user = @p_con_act_user
WHERE @p_action = 'Modify' AND con_id = @p_con_id;
