-- Stand-in for the database procedure: deletes one subject file with its parts if its action date is still the
-- one read (error 50000 if not).
-- @p_action varchar
-- @p_f_act_date datetime
-- @p_f_act_user varchar
-- @p_f_file_no int
SELECT 'The subject file was changed or deleted by another user.' AS "@error"
WHERE NOT EXISTS (SELECT 1 FROM Files WHERE f_File_No = @p_f_file_no AND f_act_date = @p_f_act_date);
DELETE FROM File_Parts_Current WHERE fipc_file_ind = 'S' AND fipc_file_no = @p_f_file_no;
DELETE FROM File_Parts WHERE fip_File_Ind = 'S' AND fip_File_No = @p_f_file_no;
DELETE FROM Files WHERE f_File_No = @p_f_file_no;
